using Kompas.Mcp.Core.Documents;
using Kompas.Mcp.Core.Query;
using Kompas6Constants;
using KompasAPI7;
using static Kompas.Mcp.Core.Embodiments.EmbodimentTarget;

namespace Kompas.Mcp.Core.Embodiments;

/// <summary>Исполнения активной модели; prepare (поток КОМПАС) сбрасывает сессию построения перед сменой текущего.</summary>
public sealed class EmbodimentService(KompasSession session)
{
    public Task<IReadOnlyList<EmbodimentInfo>> ListAsync() => session.RunAsync(app => List(ActiveModel.Part(app)));

    public Task<EmbodimentChange> SetCurrentAsync(int index, Action prepare) =>
        session.RunAsync(app => Switch(app, ActiveModel.Part(app), index, prepare));

    public Task<EmbodimentChange> SetCurrentAsync(string? target, Action prepare, int? component) => session.RunAsync(app =>
    {
        IPart7 part = ModelGeometry.Part(app, component);
        // an instance is placed again by the assembly; the document's build session stays valid
        return Switch(app, part, Resolve(List(part), Required(target, "target")).Index, component is null ? prepare : null);
    });

    public Task<EmbodimentChange> AddAsync(
        EmbodimentKind kind, string number, string? parent, bool depended, string? additionalNumber, Action prepare) => session.RunAsync(app =>
    {
        var (part, m, all) = Table(app);
        number = Unique(all, Required(number, "number"));
        // without a table the only parent is the base one it starts with
        int from = string.IsNullOrWhiteSpace(parent) || all.Count == 0 ? m.CurrentEmbodimentIndex : Resolve(all, parent).Index;
        prepare();
        Check(m.AddEmbodiment(from, (ksEmbodimentTypeEnum)kind, depended, number, additionalNumber?.Trim() ?? ""));
        var change = Change(part);
        return change with { Added = change.Current };
    });

    public Task<EmbodimentChange> DeleteAsync(string target, Action prepare) => session.RunAsync(app =>
    {
        var (part, m, all) = Table(app);
        var e = Resolve(all, Required(target, "target"));
        if (e.Index == 0)
            throw new ArgumentException($"Базовое исполнение {Label(e)} не удаляется. {Available(all)}");
        prepare();
        Check(m.DeleteEmbodiment(e.Index));
        return Change(part) with { Deleted = e };
    });

    public Task<EmbodimentChange> RenameAsync(string target, string number) => session.RunAsync(app =>
    {
        var (part, m, all) = Table(app);
        var e = string.IsNullOrWhiteSpace(target) && all.Count > 0 ? all[m.CurrentEmbodimentIndex] : Resolve(all, target!);
        if (e.Kind == EmbodimentKind.Variant)
            throw new ArgumentException($"{Label(e)} — вариант: номера у него нет, только имя.");
        m.GetEmbodiment(e.Index).Number = Unique(all, Required(number, "number"));
        var change = Change(part);
        return change with { Renamed = change.Embodiments[e.Index] };
    });

    internal static IReadOnlyList<EmbodimentInfo> List(IPart7 part)
    {
        var m = (IEmbodimentsManager)part;
        return [.. Enumerable.Range(0, m.EmbodimentCount).Select(i => m.GetEmbodiment(i) is var e ? new EmbodimentInfo(i, e.Number, e.FullMarking, (EmbodimentKind)e.Kind) : null!)];
    }

    // box and mass of each: switch to it, read, and come back to the current one
    internal static ModelDescription.EmbodimentEntry[] Entries(IPart7 part)
    {
        var m = (IEmbodimentsManager)part;
        int current = m.CurrentEmbodimentIndex;
        try
        {
            return [.. List(part).Select(e => m.SetCurrentEmbodiment(e.Index) && part.ResultBodies is { Length: > 0 } bodies
                ? new ModelDescription.EmbodimentEntry(e.Index, Marking(e), ModelGeometry.Box(bodies), part.MassInertiaParam.Mass, e.Index == current)
                : new ModelDescription.EmbodimentEntry(e.Index, Marking(e), null, null, e.Index == current))];
        }
        finally
        {
            m.SetCurrentEmbodiment(current);
        }
    }

    private static string Marking(EmbodimentInfo e) => e.FullMarking.Length > 0 ? e.FullMarking : Label(e);

    internal static string Marking(IPart7 part) => Change(part).Current?.FullMarking ?? part.Marking;

    private static (IPart7, IEmbodimentsManager, IReadOnlyList<EmbodimentInfo>) Table(IApplication app) =>
        ActiveModel.Part(app) is var part ? (part, (IEmbodimentsManager)part, List(part)) : default;

    private static EmbodimentChange Switch(IApplication app, IPart7 part, int index, Action? prepare)
    {
        var before = Change(part);
        if (before.Current?.Index == index)
            return before with { AlreadyCurrent = true };
        prepare?.Invoke();
        Check(((IEmbodimentsManager)part).SetCurrentEmbodiment(index));
        if (prepare is null)
            ActiveModel.Part(app).RebuildModel();
        return Change(part) with { Previous = before.Current };
    }

    private static EmbodimentChange Change(IPart7 part)
    {
        var all = List(part);
        var current = all.ElementAtOrDefault(((IEmbodimentsManager)part).CurrentEmbodimentIndex);
        if (current is not null && part.ResultBodies is { Length: > 0 } bodies)
            all = [.. all.Select(e => e == current ? current = e with { Box = ModelGeometry.Box(bodies) } : e)];
        return new(all, current);
    }

    private static string Unique(IReadOnlyList<EmbodimentInfo> all, string number) =>
        all.Any(e => e.Number.Equals(number, StringComparison.OrdinalIgnoreCase)) ? throw new ArgumentException($"«{number}» уже есть. {Available(all)}") : number;

    private static string Required(string? text, string name) =>
        string.IsNullOrWhiteSpace(text) ? throw new ArgumentException($"Не указан {name}.") : text.Trim();

    private static void Check(bool done)
    {
        if (!done)
            throw new InvalidOperationException("Модель не перестроилась: проверьте переменные.");
    }
}
