/*
 * Registers the KOMPAS COM session, its services and a shared operation log in the container, then
 * wires the MCP server's request filters, tools, prompts and resources. AddKompasServices must run
 * first: it creates the OperationLog and returns it, and the caller passes that same instance to
 * AddKompasTools and later to LogStartupDiagnostics. This way the prewarm, prompt reads, resource
 * reads and tool calls all write into one buffer. The list filters hide, reshape, sort and cache
 * the catalogs. The call filters time each request and log it, and the tool-call filter turns most
 * unhandled exceptions into error results instead of protocol errors. The lazily built help
 * library is shared between the container registration and the help resources.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.Json.Nodes;
using Kompas.Mcp.Core;
using Kompas.Mcp.Core.Appearance;
using Kompas.Mcp.Core.Assemblies;
using Kompas.Mcp.Core.Conversion;
using Kompas.Mcp.Core.Diagnostics;
using Kompas.Mcp.Core.Documents;
using Kompas.Mcp.Core.Drawings;
using Kompas.Mcp.Core.Editing;
using Kompas.Mcp.Core.Embodiments;
using Kompas.Mcp.Core.Help;
using Kompas.Mcp.Core.Interop;
using Kompas.Mcp.Core.Modeling;
using Kompas.Mcp.Core.Query;
using Kompas.Mcp.Core.Startup;
using Kompas.Mcp.Core.Threading;
using Kompas.Mcp.Core.Validation;
using Kompas.Mcp.Core.Vision;
using Kompas.Mcp.Host.Preview;
using Kompas.Mcp.Host.Resources;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace Kompas.Mcp.Host;

/// <summary>
/// Регистрация сервисов, фильтров запросов и инструментов MCP-сервера КОМПАС.
/// </summary>
public static class KompasMcpSetup
{
    /// <summary>
    /// Extension block: members declared inside are called as instance methods on an
    /// IServiceCollection, for example services.AddKompasServices().
    /// </summary>
    extension(IServiceCollection services)
    {
        /// <summary>
        /// Регистрирует инфраструктуру COM-сеанса: <see cref="KompasDispatcher"/>, <see cref="KompasSession"/>,
        /// прогрев и сервисы КОМПАС. Возвращает общий журнал операций.
        /// </summary>
        public OperationLog AddKompasServices()
        {
            // Fails fast before any process-wide culture change or registration takes place.
            ArgumentNullException.ThrowIfNull(services);

            // Числовые параметры пишутся и читаются инвариантно — вне зависимости от локали процесса.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            // The default covers threads that have not set their own culture, and this line also
            // sets the calling thread directly. Both changes are process-wide side effects that
            // happen at registration time, not when a service is resolved.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            // Dispatcher and session are singletons, so every service resolved from this container
            // shares one KOMPAS session.
            services.AddSingleton<KompasDispatcher>();
            services.AddSingleton<KompasSession>();
            // The hosted prewarm starts with the host and writes into the same OperationLog
            // registered below.
            services.AddHostedService<KompasPrewarm>();

            services.AddSingleton<DocumentService>();
            services.AddSingleton<PartModeler>();
            services.AddSingleton<HoleService>();
            services.AddSingleton<ThreadService>();
            services.AddSingleton<PrimitiveService>();
            services.AddSingleton<AssemblyService>();
            services.AddSingleton<EmbodimentService>();
            services.AddSingleton<DrawingService>();
            services.AddSingleton<VariableService>();
            services.AddSingleton<FeatureParameterService>();
            services.AddSingleton<SnapshotService>();

            services.AddSingleton<QueryService>();
            services.AddSingleton<SelectionService>();
            services.AddSingleton<ModelInspectionService>();
            services.AddSingleton<SectionService>();
            services.AddSingleton<ConversionService>();
            services.AddSingleton<DrawingImportService>();
            services.AddSingleton<Drawing2dService>();

            services.AddSingleton<FaceEditService>();
            services.AddSingleton<SolidEditService>();

            services.AddSingleton<AppearanceService>();
            services.AddSingleton<ValidationService>();
            // Reading Value here builds the help library at registration time. The same instance
            // is later passed to HelpResources.Create, so the container and the help resources
            // share one object.
            services.AddSingleton(EmbeddedHelp.Value);

            services.AddSingleton<AutoValidation>();

            // Журнал создаётся здесь, а не на хосте: прогрев обязан записаться в тот же буфер, что и вызовы
            // инструментов.
            var operationLog = new OperationLog();
            // The exact instance is both registered and returned, so filters that capture it and
            // services that resolve it write into one buffer.
            services.AddSingleton(operationLog);
            return operationLog;
        }
    }

    /// <summary>Встроенная справка: одна на процесс, создаётся при первом обращении.</summary>
    private static readonly Lazy<HelpLibrary> EmbeddedHelp = new(() => new());

    /// <summary>
    /// Extension block for the MCP server builder: AddKompasTools becomes callable as
    /// builder.AddKompasTools(...).
    /// </summary>
    extension(IMcpServerBuilder builder)
    {
        // Expects the OperationLog returned by AddKompasServices. Module modes, hidden and
        // disabled tool sets and the confirmation mode are computed once here and captured by the
        // filter closures, so later environment changes have no effect on a running server.
        // Returns the builder for chaining.
        public IMcpServerBuilder AddKompasTools(
            OperationLog operationLog,
            TimeSpan? catalogTtl = null,
            IReadOnlyDictionary<string, ToolModuleMode>? moduleModes = null,
            ConfirmMode? confirmMode = null)
        {
            ArgumentNullException.ThrowIfNull(builder);
            ArgumentNullException.ThrowIfNull(operationLog);

            // Each parameter left null falls back to the default TTL or to values read from
            // environment variables, so tests can pass explicit values.
            var ttl = catalogTtl ?? ToolCatalogCache.DefaultTtl;
            var modes = moduleModes ?? ToolModules.ReadModesFromEnvironment();
            // Hidden tools are removed from the list response only, while disabled tools are
            // refused at call time below. The two sets are derived separately from the same modes.
            var hiddenTools = ToolModules.HiddenToolNames(modes);
            var disabledTools = ToolModules.DisabledToolNames(modes);
            var confirm = confirmMode ?? DestructiveConfirmation.ReadFromEnvironment();

            // Server options are adjusted through the options pipeline when McpServerOptions is
            // first resolved, not immediately.
            builder.Services.Configure<McpServerOptions>(KompasServerOptions.Apply);

            // The steps run in a fixed order on the downstream list: hiding, AlwaysLoadTools,
            // McpApps with the preview resource URI, schema compaction, sorting, and caching last.
            // As a result, the cache step sees the final, sorted catalog.
            builder.WithRequestFilters(filters => filters.AddListToolsFilter(next => async (context, ct) =>
            {
                var result = await next(context, ct);
                // The list is rebuilt only when some tools are hidden; with an empty set the
                // original list is kept.
                if (hiddenTools.Count > 0)
                {
                    result.Tools = [.. result.Tools.Where(tool => !hiddenTools.Contains(tool.Name))];
                }

                AlwaysLoadTools.Apply(result.Tools);
                result.Tools = McpApps.Apply(result.Tools, PreviewResources.Uri);

                ToolSchemaCompactor.Apply(result.Tools);

                result.Tools = ToolCatalogOrder.Sort(result.Tools);
                return ToolCatalogCache.Apply(result, ttl);
            }));
            // Prompt, resource and resource-template lists get only the cache step, with the same
            // TTL as the tool list.
            builder.WithRequestFilters(filters => filters.AddListPromptsFilter(next => async (context, ct) =>
                ToolCatalogCache.Apply(await next(context, ct), ttl)));
            builder.WithRequestFilters(filters => filters.AddListResourcesFilter(next => async (context, ct) =>
                ToolCatalogCache.Apply(await next(context, ct), ttl)));
            builder.WithRequestFilters(filters => filters.AddListResourceTemplatesFilter(next => async (context, ct) =>
                ToolCatalogCache.Apply(await next(context, ct), ttl)));

            // Prompt reads are timed and logged, and every failure is rethrown to the client. A
            // missing name is logged as "?".
            builder.WithRequestFilters(filters => filters.AddGetPromptFilter(next => async (context, ct) =>
            {
                var name = context.Params?.Name ?? "?";
                var started = Stopwatch.GetTimestamp();
                try
                {
                    var result = await next(context, ct);
                    // The entry is handed to Write as a factory. RequestLog marks it Ok because
                    // the error is null.
                    operationLog.Write(() => RequestLog(
                        name, context.Server, context.Params?.Meta, Stopwatch.GetElapsedTime(started), null));
                    return result;
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    operationLog.Write(() => RequestLog(
                        name, context.Server, context.Params?.Meta, Stopwatch.GetElapsedTime(started), "Запрос отменён клиентом."));
                    throw;
                }
                catch (Exception ex)
                {
                    operationLog.Write(() => RequestLog(
                        name, context.Server, context.Params?.Meta, Stopwatch.GetElapsedTime(started), ex.Message));
                    throw;
                }
            }));
            // Same timing and logging as prompt reads, keyed by the resource URI instead of a
            // name.
            builder.WithRequestFilters(filters => filters.AddReadResourceFilter(next => async (context, ct) =>
            {
                var name = context.Params?.Uri ?? "?";
                var started = Stopwatch.GetTimestamp();
                try
                {
                    var result = await next(context, ct);
                    operationLog.Write(() => RequestLog(
                        name, context.Server, context.Params?.Meta, Stopwatch.GetElapsedTime(started), null));
                    return result;
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    operationLog.Write(() => RequestLog(
                        name, context.Server, context.Params?.Meta, Stopwatch.GetElapsedTime(started), "Запрос отменён клиентом."));
                    throw;
                }
                catch (Exception ex)
                {
                    operationLog.Write(() => RequestLog(
                        name, context.Server, context.Params?.Meta, Stopwatch.GetElapsedTime(started), ex.Message));
                    throw;
                }
            }));
            // Disabled tools are refused before the timer starts and before next is called. They
            // are logged with zero duration and answered with an IsError result instead of an
            // exception.
            builder.WithRequestFilters(filters => filters.AddCallToolFilter(next => async (context, ct) =>
            {
                var name = context.Params?.Name;
                if (name is not null && disabledTools.Contains(name))
                {
                    var module = ToolModules.ModuleOf(name);
                    // Variable stays null when the module is unknown or has no
                    // environment-variable entry. ToolErrorText then receives null for it.
                    var variable = module is not null && ToolModules.EnvVarByModule.TryGetValue(module, out var named)
                        ? named : null;
                    var message = ToolErrorText.DescribeDisabledModule(name, module, variable);
                    operationLog.Write(() => ToolCallLog.Describe(context, TimeSpan.Zero, null, message));
                    return new CallToolResult
                    {
                        Content = [new TextContentBlock { Text = message }],
                        IsError = true,
                    };
                }

                var started = Stopwatch.GetTimestamp();
                try
                {
                    var result = await next(context, ct);
                    operationLog.Write(() => ToolCallLog.Describe(context, Stopwatch.GetElapsedTime(started), result, null));
                    return result;
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    operationLog.Write(() => ToolCallLog.Describe(
                        context, Stopwatch.GetElapsedTime(started), null, "Вызов отменён клиентом."));
                    throw;
                }
                catch (McpProtocolException ex)
                {
                    operationLog.Write(() => ToolCallLog.Describe(
                        context, Stopwatch.GetElapsedTime(started), null, ex.Message));
                    throw;
                }
                catch (Exception ex) when (ex is not OperationCanceledException and not InputRequiredException)
                {
                    var message = ToolErrorText.Describe(context.Params?.Name, ex);

                    // Если вход отбит проверкой дескрипторов, к сообщению дописываются живые дескрипторы модели.
                    message = AppendLiveHandles(message, ex, context.Services);
                    // The client message and the logged text start out equal, and only the logged
                    // copy gains hidden detail. For example, message "X" with hidden detail "Y"
                    // logs "X [Y]" while the client sees "X".
                    var logged = message;

                    // Технические детали идут лишь в журнал.
                    var hidden = ToolErrorText.HiddenDetail(ex);
                    if (hidden is not null) logged = $"{logged} [{hidden}]";

                    operationLog.Write(() => ToolCallLog.Describe(
                        context, Stopwatch.GetElapsedTime(started), null, logged));

                    return new CallToolResult
                    {
                        Content = [new TextContentBlock { Text = message }],
                        IsError = true,
                    };
                }
            }).AddCallToolFilter(DestructiveConfirmation.CreateFilter(confirm, null)));
            // Tools, prompts and resources are discovered by attribute scan of this assembly. Help
            // resources come from the shared help library, and the preview resource supplies the
            // URI used by McpApps in the list filter.
            return builder
                .WithToolsFromAssembly(typeof(KompasMcpSetup).Assembly)
                .WithPromptsFromAssembly(typeof(KompasMcpSetup).Assembly)
                .WithResourcesFromAssembly(typeof(KompasMcpSetup).Assembly)
                .WithResources(HelpResources.Create(EmbeddedHelp.Value))
                .WithResources([PreviewResources.Create()]);
        }
    }

    /// <summary>
    /// Дописывает к сообщению описание живых дескрипторов модели, если в цепочке исключений есть
    /// <see cref="BuildHandleInputException"/>.
    /// </summary>
    private static string AppendLiveHandles(string message, Exception exception, IServiceProvider? services)
    {
        // Without a service provider there is no modeler to ask, so the message is returned
        // unchanged.
        if (services is null) return message;
        var isHandleInputError = false;
        // Walks the InnerException chain and stops at the first BuildHandleInputException. For
        // example, a wrapper whose inner exception is that type matches on the second step.
        for (var cursor = exception; cursor is not null && !isHandleInputError; cursor = cursor.InnerException)
            isHandleInputError = cursor is BuildHandleInputException;
        if (!isHandleInputError) return message;
        try
        {
            // The modeler is resolved optionally. Any exception thrown while describing handles is
            // swallowed so that the error result still goes out with the plain message.
            return services.GetService<PartModeler>() is { } modeler
                ? $"{message} {modeler.DescribeLiveHandles()}"
                : message;
        }
        catch
        {
            return message;
        }
    }

    /// <summary>
    /// Диагностика запуска: пишет в журнал каталог interop-сборок КОМПАС или причину, по которой он не найден,
    /// и состояние журнала операций.
    /// </summary>
    public static void LogStartupDiagnostics(this IServiceProvider services, OperationLog operationLog)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(operationLog);

        // One logger category, "Kompas.Interop", serves both the directory line and the failure
        // warning.
        var logger = services.GetRequiredService<ILoggerFactory>().CreateLogger("Kompas.Interop");
        try
        {
            // When ResolveDirectory throws KompasInteropException, only its message is logged as a
            // warning and startup continues.
            logger.LogInformation("Interop-сборки КОМПАС: {Directory}", KompasInteropLoader.ResolveDirectory());
        }
        catch (KompasInteropException ex)
        {
            logger.LogWarning("{Message}", ex.Message);
        }
        // The log state is written only when logging is enabled or an error has already been
        // recorded.
        if (operationLog.Enabled || operationLog.LastError is not null)
            logger.LogInformation("{Message}", operationLog.Describe());
    }

    /// <summary>Запись журнала о чтении подсказки или ресурса.</summary>
    private static OperationLogEntry RequestLog(string name,
        McpServer? server, JsonObject? meta, TimeSpan duration, string? error) => new()
        {
            Timestamp = DateTimeOffset.UtcNow,
            Tool = name,
            Session = string.IsNullOrEmpty(server?.SessionId) ? OperationLogSession.Id : server.SessionId,
            Protocol = ClientProtocol.Version(meta),
            Negotiated = server?.NegotiatedProtocolVersion,
            Elicitation = ToolCallLog.ElicitationLevel(server?.ClientCapabilities),
            Duration = duration,
            Ok = error is null,
            Error = error,
        };
}
