// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
namespace KompasAPI7;

/// <summary>Переменная модели или параметр операции.</summary>
public partial interface IVariable7
{
    string Name { get; }

    double Value { get; }

    /// <summary>Непонятое выражение переменная отвергает, параметр операции молча оставляет прежнее.</summary>
    string Expression { get; set; }

    string Note { get; set; }

    bool External { get; set; }

    /// <summary>Справочная переменная.</summary>
    bool Information { get; set; }

    /// <summary>Подпись параметра операции («Расстояние 1»); "" у переменной модели.</summary>
    string ParameterNote { get; }

    /// <summary>false — не удаляется (параметр операции).</summary>
    bool Delete();
}
