/*
 * Numbering starts at 1, so an unset TipoImpresion property holds 0, which matches no member.
 */
namespace COM.Standalone.NET.Impresiones.Libraries.Entities
{
    public enum TipoImpresionEnum
    {
        TODOS_LOS_PERMISOS = 1,
        IMPRESORAS_SUGERIDAS = 2,
        IMPRESORAS_LOCALES = 3,
        ESPECIES_VENALES = 4
    }
}
