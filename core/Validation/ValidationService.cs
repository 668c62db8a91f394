namespace Kompas.Mcp.Core.Validation;

/// <summary>Служба проверки построения (только регистрация).</summary>
public sealed class ValidationService;
