/*
 * Creates a cosmetic thread on a cylindrical face of the active part inside the KOMPAS session.
 * The face is given by index or by a 3D point. The feature reports the face diameter, the face
 * length and whether the face is outer, and these feed ThreadRequest.Resolve. Sizes are then set,
 * the feature is created and registered with PartModeler, and the axis is returned.
 */
using Kompas.Mcp.Core.Documents;
using Kompas6Constants;
using KompasAPI7;

namespace Kompas.Mcp.Core.Modeling;

/// <summary>Условная резьба на цилиндрической грани.</summary>
public sealed class ThreadService(KompasSession session, PartModeler modeler)
{
    public Task<ThreadResult> ThreadAsync(int? faceIndex, Point3d? point, ThreadRequest request, string? name) =>
        session.RunAsync(app =>
        {
            var thread = (IThread)ActiveModel.Part(app).NewFeature(ksObj3dTypeEnum.o3d_thread);
            // The base object is either the face index or an array of the point's three
            // coordinates.
            thread.BaseObjects = [faceIndex is { } i ? i : new[] { point!.Value.X, point.Value.Y, point.Value.Z }];
            // A diameter of zero or less is read as no cylindrical face at that address.
            if (thread.FaceDiameter <= 0)
                throw new ArgumentException(
                    $"{(faceIndex is { } f ? $"Грань [{f}]" : $"Грань в точке {point}")} не найдена или не цилиндрическая: резьба ложится на вал или отверстие.");
            (double diameter, double pitch) = request.Resolve(thread.FaceDiameter, thread.Outer);
            // Without a requested length the thread covers the whole face length.
            double length = request.Length ?? thread.FaceLength;
            // Direction flag comes from handedness: a right-hand thread passes true.
            thread.Direction = PartModeler.Way(!request.Left);
            PartModeler.Size(thread, null, ("Номинальный диаметр", new(diameter)), ("Шаг", new(pitch)), ("Длина", new(length)));
            if (!string.IsNullOrWhiteSpace(name)) thread.Name = name.Trim();
            // A failed Create reports the feature's own error text.
            if (!thread.Create()) throw new InvalidOperationException($"Резьба не построена: {thread.Error}");
            // Axis holds the start x, y, z followed by the end x, y, z.
            double[] a = thread.Axis;
            return new ThreadResult(modeler.RegisterFeature(thread), thread.Outer, diameter, pitch, length, request.Left,
                new(a[0], a[1], a[2]), new(a[3], a[4], a[5]));
        });
}
