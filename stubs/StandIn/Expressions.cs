// Stand-in КОМПАС: простой вычислитель выражений переменных, не сам КОМПАС.
using System.Globalization;

namespace Kompas.StandIn;

/// <summary>Выражения: числа через точку, имена, + − * / ^, скобки, функции с «;» между аргументами, углы в радианах.</summary>
public static class Expressions
{
    private static readonly Dictionary<string, Func<double[], double>> Functions = new()
    {
        ["sin"] = a => Math.Sin(a[0]), ["cos"] = a => Math.Cos(a[0]), ["tan"] = a => Math.Tan(a[0]),
        ["asin"] = a => Math.Asin(a[0]), ["acos"] = a => Math.Acos(a[0]), ["atan"] = a => Math.Atan(a[0]),
        ["sqrt"] = a => Math.Sqrt(a[0]), ["abs"] = a => Math.Abs(a[0]), ["exp"] = a => Math.Exp(a[0]),
        ["ln"] = a => Math.Log(a[0]), ["lg"] = a => Math.Log10(a[0]), ["pow"] = a => Math.Pow(a[0], a[1]),
        ["min"] = a => a.Min(), ["max"] = a => a.Max(),
    };

    /// <summary>Значение выражения; name даёт значения имён. FormatException — не читается или не вычисляется.</summary>
    public static double Evaluate(string expression, Func<string, double> name)
    {
        var at = 0;
        char Peek()
        {
            while (at < expression.Length && char.IsWhiteSpace(expression[at])) at++;
            return at < expression.Length ? expression[at] : '\0';
        }
        bool Take(char c) => Peek() == c && ++at > 0;
        FormatException Error(string what) => new($"Выражение «{expression}» не читается: {what}.");
        double Sum()
        {
            for (var v = Product(); ; )
                if (Take('+')) v += Product();
                else if (Take('-')) v -= Product();
                else return v;
        }
        double Product()
        {
            for (var v = Unary(); ; )
                if (Take('*')) v *= Unary();
                else if (Take('/')) v /= Unary();
                else return v;
        }
        double Unary() => Take('-') ? -Unary() : Take('+') ? Unary() : Power();
        double Power()
        {
            var v = Atom();
            return Take('^') ? Math.Pow(v, Unary()) : v;
        }
        double Atom()
        {
            var c = Peek();
            var start = at;
            if (Take('('))
                return Sum() is var v && Take(')') ? v : throw Error("нет «)»");
            if (char.IsDigit(c) || c == '.')
            {
                while (at < expression.Length && (char.IsDigit(expression[at]) || expression[at] is '.' or 'e' or 'E'
                    || expression[at] is '+' or '-' && expression[at - 1] is 'e' or 'E'))
                    at++;
                return double.TryParse(expression[start..at], NumberStyles.Float, CultureInfo.InvariantCulture, out var n)
                    ? n : throw Error($"число «{expression[start..at]}»");
            }
            if (!char.IsLetter(c) && c != '_')
                throw Error(c == '\0' ? "выражение оборвано" : $"знак «{c}»");
            while (at < expression.Length && (char.IsLetterOrDigit(expression[at]) || expression[at] == '_')) at++;
            var id = expression[start..at];
            if (!Take('('))
                return id == "pi" ? Math.PI : name(id);
            var args = new List<double> { Sum() };
            while (Take(';')) args.Add(Sum());
            if (!Take(')'))
                throw Error(Peek() == ',' ? "аргументы функции разделяются «;»" : $"нет «)» после аргументов {id}");
            return Functions.TryGetValue(id.ToLowerInvariant(), out var f) && args.Count >= (id == "pow" ? 2 : 1)
                ? f([.. args]) : throw Error($"неизвестная функция {id}");
        }
        var value = Sum();
        if (Peek() != '\0')
            throw Error($"лишнее «{expression[at..]}»");
        return double.IsFinite(value) ? value : throw new FormatException($"Выражение «{expression}» не вычисляется.");
    }
}
