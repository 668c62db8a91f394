/*
 * Reads and rewrites the parameters of tree nodes in the active part. Listing reports each
 * variable of either every node or one node picked by index or name. Linking first looks up every
 * node and parameter, then writes all the new expressions and rebuilds once. If that rebuild
 * fails, the saved old expressions are written back and rebuilt before an exception is thrown.
 * NodeIndex and Parameter throw argument errors that list what does exist.
 */
using System.Globalization;
using Kompas.Mcp.Core.Documents;
using KompasAPI7;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Параметры операций дерева и их связь с переменными.</summary>
public sealed class FeatureParameterService(KompasSession session)
{
    /// <summary>Узел по имени или индексу; null — всё дерево.</summary>
    public Task<IReadOnlyList<FeatureParameterInfo>> ListParametersAsync(string? feature) => session.RunAsync(app =>
    {
        var nodes = ActiveModel.Part(app).Features;
        // An unknown selector throws from NodeIndex instead of producing an empty list.
        var picked = feature is null ? Enumerable.Range(0, nodes.Length) : [NodeIndex(nodes, feature)];
        return (IReadOnlyList<FeatureParameterInfo>)[.. picked.SelectMany(i => nodes[i].Variables.Select(v => new FeatureParameterInfo(
            i, nodes[i].Name, v.ParameterNote, v.Name, v.Value,
            double.TryParse(v.Expression, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? "" : v.Expression)))];
    });

    /// <summary>Пакет одним перестроением, при отказе откат целиком.</summary>
    public Task<(IReadOnlyList<ParameterLinkResult> Results, IReadOnlyList<string> UnusedVariables)> LinkParametersAsync(
        IReadOnlyList<ParameterLinkInput> specs) => session.RunAsync(app =>
    {
        var part = ActiveModel.Part(app);
        var nodes = part.Features;
        // All lookups finish before any write, so a bad node or parameter throws with the model
        // unchanged.
        var links = specs.Select(s =>
        {
            var i = NodeIndex(nodes, s.Feature!);
            var p = Parameter(nodes[i], s.Parameter!);
            return (Spec: s, Index: i, Parameter: p, Old: p.Expression);
        }).ToList();
        links.ForEach(l => l.Parameter.Expression = l.Spec.Expression!);
        // On a failed rebuild, the captured Old expressions are restored and the model is rebuilt
        // to its prior state.
        if (!part.RebuildModel())
        {
            links.ForEach(l => l.Parameter.Expression = l.Old);
            part.RebuildModel();
            throw new InvalidOperationException("Модель не перестроилась с новыми выражениями: связи не применены, параметры возвращены как были.");
        }
        // Applied is false whenever the expression stored after the rebuild differs from the
        // requested text.
        return ((IReadOnlyList<ParameterLinkResult>)[.. links.Select(l => new ParameterLinkResult(l.Index, nodes[l.Index].Name, l.Spec.Parameter!,
                l.Spec.Expression!, l.Parameter.Expression, l.Parameter.Value, l.Parameter.Expression == l.Spec.Expression))],
            (IReadOnlyList<string>)[.. VariableService.Unused(part).Select(v => v.Name)]);
    });

    private static int NodeIndex(IFeature7[] nodes, string feature)
    {
        feature = feature.Trim();
        // NumberStyles.None accepts digits only, so "3" is read as index 3, and an out-of-range
        // index throws without trying names. Input such as "-1", or a name with letters, falls
        // through to an exact ordinal name match, where the first match wins.
        if (int.TryParse(feature, NumberStyles.None, CultureInfo.InvariantCulture, out var index))
            return index < nodes.Length ? index : throw new ArgumentException(nodes.Length == 0 ? "Дерево построения пусто."
                : $"Узла [{index}] нет: в дереве {nodes.Length} узлов (0…{nodes.Length - 1}).", nameof(feature));
        var found = Array.FindIndex(nodes, n => n.Name == feature);
        return found >= 0 ? found : throw new ArgumentException($"Узла «{feature}» в дереве нет. Узлы: "
            + (nodes.Length == 0 ? "нет." : string.Join(", ", nodes.Select((n, i) => $"[{i}] «{n.Name}»")) + "."), nameof(feature));
    }

    // По подписи или, у тёзок, по внутреннему имени.
    private static IVariable7 Parameter(IFeature7 node, string parameter)
    {
        var all = node.Variables;
        // Both the caption and the internal name match. Several parameters sharing one caption
        // give a count above one and then require the internal name.
        var named = all.Where(v => v.ParameterNote == parameter || v.Name == parameter).ToList();
        return named.Count switch
        {
            1 => named[0],
            0 => throw new ArgumentException($"У узла «{node.Name}» нет параметра «{parameter}». Есть: "
                + (all.Length == 0 ? "ничего." : string.Join(", ", all.Select(v => $"{v.ParameterNote} ({v.Name})")) + "."), nameof(parameter)),
            _ => throw new ArgumentException($"У узла «{node.Name}» несколько параметров «{parameter}»: укажите внутреннее имя ("
                + string.Join(", ", named.Select(v => v.Name)) + ").", nameof(parameter)),
        };
    }
}
