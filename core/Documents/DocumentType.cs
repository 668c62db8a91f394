namespace Kompas.Mcp.Core.Documents;

/// <summary>Тип документа КОМПАС.</summary>
public enum DocumentType { Part, Assembly, Drawing, Fragment, Specification, Text }
