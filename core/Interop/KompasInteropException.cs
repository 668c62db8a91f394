namespace Kompas.Mcp.Core.Interop;

/// <summary>Interop-сборки КОМПАС не найдены или не загружаются; сообщение называет настройку.</summary>
public sealed class KompasInteropException(string message, Exception? inner = null) : Exception(message, inner);
