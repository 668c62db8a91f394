using System.Reflection;
using Kompas.Mcp.Host.Preview;
using Kompas.Mcp.Host.Tools;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host;

/// <summary>
/// Модули инструментов: по классу инструментов на модуль, у каждого модуля своя переменная окружения
/// enabled | hidden | disabled.
/// </summary>
public static class ToolModules
{
    // Порядок строк — порядок каталога (ToolCatalogOrder): подключение и справка, затем ход работы.
    private static readonly (Type Class, string Module)[] Classes =
    [
        (typeof(SystemTools), "system"), (typeof(HelpTools), "help"), (typeof(DocumentTools), "documents"),
        (typeof(SketchTools), "sketches"), (typeof(FeatureTools), "features"), (typeof(InspectionTools), "inspection"),
        (typeof(QueryTools), "query"), (typeof(VariableTools), "variables"), (typeof(EmbodimentTools), "embodiments"),
        (typeof(ThreadTools), "thread"), (typeof(AssemblyTools), "assemblies"), (typeof(DrawingTools), "drawings"),
        (typeof(ConversionTools), "conversion"), (typeof(VisionTools), "vision"), (typeof(PreviewTools), "preview"),
    ];

    /// <summary>Все инструменты с модулями: модули по порядку, внутри — в порядке объявления.</summary>
    internal static readonly IReadOnlyList<(string Tool, string Module)> Tools =
    [
        .. Classes.SelectMany(c => c.Class.GetMethods()
            .Select(m => (Method: m, Attribute: m.GetCustomAttribute<McpServerToolAttribute>()))
            .Where(m => m.Attribute is not null)
            .OrderBy(m => m.Method.MetadataToken)
            .Select(m => (m.Attribute!.Name ?? m.Method.Name, c.Module)))
    ];

    private static readonly Dictionary<string, string> ModuleByTool = Tools.ToDictionary(t => t.Tool, t => t.Module);

    /// <summary>Переменная окружения модуля: KOMPAS_MCP_MODULE_ и имя модуля заглавными.</summary>
    public static IReadOnlyDictionary<string, string> EnvVarByModule { get; } =
        Classes.ToDictionary(c => c.Module, c => "KOMPAS_MCP_MODULE_" + c.Module.ToUpperInvariant());

    /// <summary>Модуль инструмента; <c>null</c> — инструмент не из модулей.</summary>
    public static string? ModuleOf(string tool) => ModuleByTool.GetValueOrDefault(tool);

    /// <summary>Инструменты скрытых модулей — их нет в tools/list.</summary>
    public static IReadOnlySet<string> HiddenToolNames(IReadOnlyDictionary<string, ToolModuleMode> modes) =>
        ToolsIn(modes, ToolModuleMode.Hidden);

    /// <summary>Инструменты выключенных модулей — в списке есть, вызов отбивается.</summary>
    public static IReadOnlySet<string> DisabledToolNames(IReadOnlyDictionary<string, ToolModuleMode> modes) =>
        ToolsIn(modes, ToolModuleMode.Disabled);

    private static HashSet<string> ToolsIn(IReadOnlyDictionary<string, ToolModuleMode> modes, ToolModuleMode mode) =>
        [.. Tools.Where(t => modes.GetValueOrDefault(t.Module) == mode).Select(t => t.Tool)];

    /// <summary>Режимы модулей из переменных окружения; не заданная — enabled.</summary>
    /// <exception cref="ArgumentException">Значение не enabled | hidden | disabled.</exception>
    public static IReadOnlyDictionary<string, ToolModuleMode> ReadModesFromEnvironment() =>
        EnvVarByModule.ToDictionary(p => p.Key, p => Parse(p.Value, Environment.GetEnvironmentVariable(p.Value)));

    private static ToolModuleMode Parse(string variable, string? value) => value?.Trim().ToLowerInvariant() switch
    {
        null or "" or "enabled" => ToolModuleMode.Enabled,
        "hidden" => ToolModuleMode.Hidden,
        "disabled" => ToolModuleMode.Disabled,
        _ => throw new ArgumentException($"{variable}=«{value}»: ожидается enabled | hidden | disabled."),
    };
}
