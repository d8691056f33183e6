/*
 * Two orientations; Landscape is 0, so an unset Orientation property reads Landscape.
 */
namespace COM.Standalone.NET.Impresiones.Libraries.Entities
{
    public enum OrientationEnum
    {
        Landscape = 0,
        Portrait = 1
    }
}
