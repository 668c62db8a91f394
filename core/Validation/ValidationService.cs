namespace Kompas.Mcp.Core.Validation;

/// <summary>Служба проверки построения; зарегистрирована, инструменты к ней не обращаются.</summary>
public sealed class ValidationService;
