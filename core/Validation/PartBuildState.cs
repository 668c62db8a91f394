using Kompas.Mcp.Core.Modeling;

namespace Kompas.Mcp.Core.Validation;

/// <summary>Снимок детали: объём, мм³, тела, габарит, узлы с ошибками.</summary>
public sealed record PartBuildState(double Volume, int Bodies, BoundingBox? Box, IReadOnlyList<string> Errors);
