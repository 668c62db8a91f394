// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
using Kompas6Constants;

namespace KompasAPI7;

public partial interface IPart7
{
    /// <summary>Компоненты сборки; у детали — пусто.</summary>
    IPart7[] Parts { get; }

    /// <summary>null — файл не читается.</summary>
    IPart7? AddFromFile(string fileName);

    /// <summary>Тела компонента на месте в сборке (ResultBodies — в его СК); у модели документа — её тела.</summary>
    IBody7[] PlacedBodies { get; }

    /// <summary>Положение компонента: {начало, ось X, ось Y} в сборке.</summary>
    double[] Placement { get; set; }
    bool Fixed { get; set; }

    /// <summary>Удаляет компонент и опирающиеся на него сопряжения.</summary>
    bool Delete();
    IMateConstraint3D[] MateConstraints { get; }

    /// <summary>Стороны: объект (IFace7, DefaultObject) компонента part или сборки (null).</summary>
    IMateConstraint3D AddMateConstraint(ksMateConstraintTypeEnum type, IPart7? part1, object object1, IPart7? part2, object object2, double value, int direction);
}
