/*
 * Supplies four ready-made MCP prompts that turn a caller's free-form argument into a fixed,
 * numbered work route for an agent that drives KOMPAS-3D through this server's tools. Each prompt
 * method is static and stateless: it builds a task line from its argument and hands that line plus
 * its fixed steps to Build, whose joined text is what the prompt returns. The argument lands
 * verbatim in the first line only, so an empty or null task or file still yields the full route,
 * because C# string concatenation treats null as empty. Drawing alone defaults its argument to
 * null and writes a note about the currently open model when the path is null or whitespace.
 */
using System.ComponentModel;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host.Prompts;

/// <summary>
/// Готовые маршруты работы: текст-инструкция для агента, работающего с КОМПАС-3D через сервер.
/// </summary>
[McpServerPromptType]
public sealed class KompasPrompts
{
    /// <summary>Деталь: подключение, документ, переменные, эскиз, формообразование, проверка и сохранение.</summary>
    /// <param name="task">Что нужно построить, в свободной форме.</param>
    /// <returns>Инструкцию для агента.</returns>
    [McpServerPrompt(Name = "part", Title = "Деталь: от подключения до проверки")]
    [Description("Маршрут построения детали в КОМПАС: документ, переменные, эскиз, формообразование, проверка.")]
    public static string Part([Description("Что нужно построить, в свободной форме")] string task) => Build(
        "Задача: " + task,
        "1. kompas_connect — подключиться к КОМПАС.",
        "2. document_create(type=part, name, marking) — создать деталь и сделать её активной.",
        "3. Если размеры должны меняться — сначала set_variable для каждого размера, потом работать от них.",
        "4. sketch_create — эскиз с размерами-выражениями по переменным.",
        "5. extrude (boss/cut) или revolve — формообразование от эскиза.",
        "6. hole, fillet_edge, chamfer_edge — отверстия и скругления, если нужны.",
        "7. Каждая операция отвечает с AutoValidation: читать строку «⚠ Сверка с запросом» и не идти дальше при предупреждении.",
        "8. describe_model(sections=box,mass,errors) — габарит, масса и отсутствие ошибок дерева в конце.",
        "9. document_save — сохранить деталь.",
        "Ссылки: help(topic=\"build-handles\"), help(topic=\"sketch-entities\"), help(topic=\"build-verification\").");

    /// <summary>Чужая модель: импорт, осмотр, прямая правка граней и экспорт.</summary>
    /// <param name="file">Путь к файлу модели для импорта.</param>
    /// <returns>Инструкцию для агента.</returns>
    [McpServerPrompt(Name = "import-edit-export", Title = "Импорт, правка и экспорт модели")]
    [Description("Маршрут чужой модели: импорт, осмотр, прямая правка граней и экспорт.")]
    public static string ImportEditExport(
        [Description("Путь к файлу модели для импорта")] string file) => Build(
        "Задача: " + file,
        "1. import_model — импортировать файл модели в КОМПАС.",
        "2. describe_model — габарит, массу, тела и дерево: понять, пришло тело или сетка.",
        "3. list_faces — грани с индексами, оси цилиндров и конусов; measure — размеры до правки.",
        "4. Правка граней: resize_face (целевой диаметр, угол конуса), replace_face (до другой грани или плоскости), remove_face (убрать отверстие, скругление, фаску), move_face (сдвиг вдоль нормали); scale_body — масштаб тела (усадка).",
        "5. После каждой правки читать сверку с запросом в ответе.",
        "6. describe_model(sections=box,mass) — сверить объём и габарит с ожидаемыми.",
        "7. export_model — выгрузить в нужный формат (STEP или STL).",
        "Ссылки: help(topic=\"model-exchange\"), help(topic=\"direct-editing\"), help(topic=\"face-addressing\").");

    /// <summary>Чертёж по модели: лист, виды, сечение, размеры, основная надпись и выгрузка для проверки.</summary>
    /// <param name="model">Путь к сохранённой модели (.m3d/.a3d) или пусто — текущая открытая модель.</param>
    /// <returns>Инструкцию для агента.</returns>
    [McpServerPrompt(Name = "drawing", Title = "Чертёж по модели")]
    [Description("Маршрут листа чертежа по модели: виды, сечение, размеры, штамп и визуальный контроль.")]
    public static string Drawing([Description("Путь к сохранённой модели (.m3d/.a3d) или пусто — текущая открытая модель")] string? model = null) => Build(
        "Задача: чертёж по модели " + (string.IsNullOrWhiteSpace(model) ? "(текущая открытая модель)" : model),
        "1. Модель должна лежать в файле: открытую несохранённую — document_save, путь запомнить.",
        "2. document_create(type=drawing) — создать лист чертежа.",
        "3. drawing_set_sheet_format — формат и ориентация листа.",
        "4. drawing_create_standard_views(partFilePath=<путь к модели>) — основные виды.",
        "5. drawing_add_section_view — разрез или сечение, если нужны внутренние элементы.",
        "6. drawing_add_dimension — размеры по видам.",
        "7. drawing_fill_title_block — основная надпись.",
        "8. drawing_export_image — выгрузить лист и посмотреть результат; describe_drawing — состав листа.",
        "Ссылки: help(topic=\"drawing-views\"), help(topic=\"drawing-dimensions\"), help(topic=\"drawing-title-block\").");

    /// <summary>Сборка: компоненты, фиксация, сопряжения, пересчёт и проверка соударений.</summary>
    /// <param name="task">Задача в свободной форме.</param>
    /// <returns>Инструкцию для агента.</returns>
    [McpServerPrompt(Name = "assembly", Title = "Сборка из деталей")]
    [Description("Маршрут сборки: компоненты, фиксация, сопряжения, пересчёт и проверка соударений.")]
    public static string Assembly([Description("Что собрать, в свободной форме")] string task) => Build(
        "Задача: " + task,
        "1. document_create(type=assembly, name) — создать сборку и сделать её активной.",
        "2. assembly_add_component(filePath) — вставить первую деталь, затем остальные.",
        "3. assembly_fix_component — зафиксировать базовую деталь: решатель её не закрепляет сам.",
        "4. assembly_add_mate — сопряжения компонентов (совпадение, соосность, расстояние и др.).",
        "5. rebuild — пересчитать сборку.",
        "6. assembly_check_interference — проверить соударения; при пересечении уточнить сопряжения.",
        "7. describe_model(sections=components,mates) — убедиться, что сопряжения валидны.",
        "Ссылка: help(topic=\"assembly-mates\").");

    /// <summary>
    /// Each argument becomes one line of the prompt text, joined by a bare "\n" rather than
    /// Environment.NewLine, so the text is the same on every platform and has no trailing newline;
    /// for example Build("Задача: вал", "1. kompas_connect — подключиться к КОМПАС.") yields those
    /// two strings separated by one "\n". Step numbers live inside the string literals and are not
    /// generated here, so inserting or removing a step in any route means renumbering the following
    /// literals by hand.
    /// </summary>
    private static string Build(params string[] lines) => string.Join("\n", lines);
}
