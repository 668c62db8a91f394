// Stand-in КОМПАС: переменная модели или параметр операции.
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using KompasAPI7;

namespace Kompas.StandIn;

public sealed class Variable : IVariable7
{
    public string Name { get; set; } = "";
    public string Expression { get; set; } = "0";
    public double Value { get; set; }
    public string Note { get; set; } = "";
    public bool External { get; set; }
    public bool Information { get; set; }
    public string ParameterNote { get; set; } = "";

    [JsonIgnore]
    public Model3D? Model { get; set; }

    string IVariable7.Expression
    {
        get => Expression;
        set
        {
            // Как КОМПАС: параметр операции молча оставляет прежнее выражение.
            try { (Value, Expression) = (Model!.Evaluate(value), value.Trim()); }
            catch (FormatException ex) when (ParameterNote.Length == 0) { throw new COMException(ex.Message); }
            catch (FormatException) { }
        }
    }

    bool IVariable7.Delete() => ParameterNote.Length == 0 && Model!.Variables.Remove(this);
}
