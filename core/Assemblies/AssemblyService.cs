namespace Kompas.Mcp.Core.Assemblies;

/// <summary>Активная сборка: компоненты, сопряжения, фиксация, перевод координат, проверка пересечений.</summary>
public sealed class AssemblyService(KompasSession session)
{
    private readonly KompasSession _session = session;

    /// <summary>Вставляет компонент из файла: origin в мировой СК, мм; повороты rx→ry→rz вокруг своих осей, град.</summary>
    public Task<AddedComponent> AddComponentAsync(string filePath, double x, double y, double z,
        double rx, double ry, double rz, string? embodiment) => throw new NotImplementedException();

    public Task<MateResult> AddMateAsync(MateType type, MateSide side1, MateSide side2, double value, MateAlignment alignment) =>
        throw new NotImplementedException();

    /// <summary>Переводит точку из СК компонента в мировую (toWorld) или обратно.</summary>
    public Task<(double X, double Y, double Z)> TransformPointAsync(int componentIndex, double x, double y, double z, bool toWorld) =>
        throw new NotImplementedException();

    public Task<AssemblyObjectRef> SetComponentFixedAsync(int componentIndex, bool fixedState) =>
        throw new NotImplementedException();

    /// <summary>Удаляет компонент вместе с опирающимися на него сопряжениями.</summary>
    public Task<AssemblyObjectRef> DeleteComponentAsync(int index) => throw new NotImplementedException();

    public Task<AssemblyObjectRef> DeleteMateAsync(int index) => throw new NotImplementedException();

    /// <summary>Проверяет пару компонентов; gap — ещё и зазор меньше этого, мм.</summary>
    public Task<InterferenceResult> CheckInterferenceAsync(int componentIndex1, int componentIndex2, double? gap) =>
        throw new NotImplementedException();
}
