// Stand-in КОМПАС: переменная модели или параметр операции в памяти, не сам КОМПАС.
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Переменная модели (ParameterNote "") или параметр операции (внутреннее имя v…, подпись «Расстояние 1»).</summary>
public sealed partial class Variable : IVariable7
{
    public string Name { get; set; } = "";

    /// <summary>Выражение как есть; проверяет запись <see cref="IVariable7.Expression"/>.</summary>
    public string Expression { get; set; } = "0";

    public double Value { get; set; }

    public string Note { get; set; } = "";

    public bool External { get; set; }

    public bool Information { get; set; }

    public string ParameterNote { get; set; } = "";

    /// <summary>Владелец; ставится при пересчёте.</summary>
    [JsonIgnore]
    public Model3D? Model { get; set; }

    string IVariable7.Expression
    {
        get => Expression;
        set
        {
            double v;
            try
            {
                v = Model!.Evaluate(value);
            }
            catch (FormatException ex)
            {
                // КОМПАС молча оставляет параметру операции прежнее выражение; переменная отвергает запись.
                if (ParameterNote.Length > 0) return;
                throw new COMException(ex.Message);
            }
            (Expression, Value) = (value.Trim(), v);
        }
    }

    bool IVariable7.Delete() => ParameterNote.Length == 0 && Model!.Variables.Remove(this);
}
