// Stand-in КОМПАС: простая замена приложения в памяти процесса, не сам КОМПАС.
using System.Runtime.InteropServices;
using KompasAPI7;

namespace Kompas.StandIn;

/// <summary>Входной класс stand-in КОМПАС: его находят по ProgID.</summary>
[ProgId("KOMPAS.Application.7")]
public sealed partial class Application : IApplication
{
    private bool _visible;
    private bool _quit;

    public bool Visible
    {
        get => Alive(_visible);
        set => _visible = Alive(value);
    }

    public string ApplicationName(bool fullName) => Alive(fullName ? "КОМПАС-3D v24 (stand-in)" : "КОМПАС-3D");

    public bool GetSystemVersion(out int major, out int minor, out int release, out int build)
    {
        (major, minor, release, build) = (Alive(24), 0, 0, 1);
        return true;
    }

    public void Quit() => _quit = true;

    /// <summary>После Quit объект отвечает, как COM-объект завершившегося процесса.</summary>
    private T Alive<T>(T value) => _quit
        ? throw new COMException("Сервер RPC недоступен.", unchecked((int)0x800706BA))
        : value;
}
