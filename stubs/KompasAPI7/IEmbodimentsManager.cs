// Заменитель interop-сборки КОМПАС (KompasAPI7): только то, что вызывает Core.
using Kompas6Constants;

namespace KompasAPI7;

/// <summary>Исполнения модели (IPart7 приводится к нему); [0] — базовое; новое становится текущим.</summary>
public partial interface IEmbodimentsManager
{
    int EmbodimentCount { get; }
    int CurrentEmbodimentIndex { get; }
    IEmbodiment GetEmbodiment(int index);
    bool SetCurrentEmbodiment(int index);

    bool AddEmbodiment(int parent, ksEmbodimentTypeEnum kind, bool depended, string number, string additionalNumber);
    bool DeleteEmbodiment(int index);
}
