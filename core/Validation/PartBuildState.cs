using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Validation;

/// <summary>Снимок детали для сверки: объём, мм³, число тел, габарит (<c>null</c> — тел нет) и узлы с ошибками.</summary>
public sealed record PartBuildState(double Volume, int Bodies, BoundingBox? Box, IReadOnlyList<string> Errors);
