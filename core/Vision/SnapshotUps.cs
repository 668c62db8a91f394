namespace Kompas.Mcp.Core.Vision;

/// <summary>Слова оси «вверх» снимка.</summary>
public static class SnapshotUps
{
    /// <summary>X | Y | Z | -X | -Y | -Z; пусто — null (по умолчанию Y).</summary>
    public static SnapshotUp? Parse(string? up) => string.IsNullOrWhiteSpace(up) ? null : up.Trim().ToUpperInvariant() switch
    {
        "X" or "+X" => SnapshotUp.X,
        "Y" or "+Y" => SnapshotUp.Y,
        "Z" or "+Z" => SnapshotUp.Z,
        "-X" => SnapshotUp.MinusX,
        "-Y" => SnapshotUp.MinusY,
        "-Z" => SnapshotUp.MinusZ,
        _ => throw new ArgumentException($"Неизвестная ось up '{up}'. Допустимо: X | Y | Z | -X | -Y | -Z."),
    };
}
