// Stand-in КОМПАС: вычислитель выражений.
using System.Globalization;
using System.Text.RegularExpressions;

namespace Kompas.StandIn;

public static class Expressions
{
    public static double Evaluate(string s, Func<string, double> name)
    {
        var at = 0;
        char Peek()
        {
            while (at < s.Length && char.IsWhiteSpace(s[at])) at++;
            return at < s.Length ? s[at] : '\0';
        }
        bool Take(char c) => Peek() == c && ++at > 0;
        FormatException Error(string what) => new($"Выражение «{s}» не читается: {what}.");
        double Sum()
        {
            var v = Product();
            while (Peek() is '+' or '-') v += s[at++] == '+' ? Product() : -Product();
            return v;
        }
        double Product()
        {
            var v = Unary();
            while (Peek() is '*' or '/') v = s[at++] == '*' ? v * Unary() : v / Unary();
            return v;
        }
        double Unary() => Take('-') ? -Unary() : Take('+') ? Unary() : Power();
        double Power() => Atom() is var v && Take('^') ? Math.Pow(v, Unary()) : v;
        double Atom()
        {
            var c = Peek();
            if (Take('('))
                return Sum() is var v && Take(')') ? v : throw Error("нет «)»");
            var id = Regex.Match(s[at..], @"^([\d.]+([eE][+-]?\d+)?|[\p{L}_][\p{L}\d_]*)").Value;
            at += id.Length;
            if (id.Length == 0)
                throw Error(c == '\0' ? "выражение оборвано" : $"знак «{c}»");
            if (!char.IsLetter(c) && c != '_')
                return double.TryParse(id, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : throw Error($"число «{id}»");
            if (!Take('('))
                return id == "pi" ? Math.PI : name(id);
            List<double> a = [Sum()];
            while (Take(';')) a.Add(Sum());
            if (!Take(')'))
                throw Error(Peek() == ',' ? "аргументы функции разделяются «;»" : $"нет «)» после аргументов {id}");
            var x = a[0];
            return id.ToLowerInvariant() switch
            {
                "sin" => Math.Sin(x), "cos" => Math.Cos(x), "tan" => Math.Tan(x), "asin" => Math.Asin(x), "acos" => Math.Acos(x),
                "atan" => Math.Atan(x), "sqrt" => Math.Sqrt(x), "abs" => Math.Abs(x), "exp" => Math.Exp(x), "ln" => Math.Log(x),
                "lg" => Math.Log10(x), "pow" when a.Count > 1 => Math.Pow(x, a[1]), "min" => a.Min(), "max" => a.Max(),
                _ => throw Error($"неизвестная функция {id}"),
            };
        }
        var value = Sum();
        if (Peek() != '\0')
            throw Error($"лишнее «{s[at..]}»");
        return double.IsFinite(value) ? value : throw new FormatException($"Выражение «{s}» не вычисляется.");
    }
}
