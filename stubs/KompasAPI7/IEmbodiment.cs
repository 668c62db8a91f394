// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
using Kompas6Constants;

namespace KompasAPI7;

/// <summary>Исполнение; Number у варианта — имя.</summary>
public partial interface IEmbodiment
{
    string Number { get; set; }
    string FullMarking { get; }
    ksEmbodimentTypeEnum Kind { get; }
}
