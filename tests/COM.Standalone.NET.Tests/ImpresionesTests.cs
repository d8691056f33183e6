using System;
using System.IO;
using System.Linq;
using COM.Standalone.NET.Common.Libraries.Controllers.Impresiones;
using COM.Standalone.NET.Common.Libraries.Controllers.Impresiones.Entities;
using COM.Standalone.NET.Common.Libraries.Tools;
using COM.Standalone.NET.Impresiones.Libraries.Entities;
using COM.Standalone.NET.Impresiones.WPF.PrintPreview;
using Newtonsoft.Json;
using Xunit;

// Las pruebas buscan archivos temporales nuevos, así que no corren a la vez
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace COM.Standalone.NET.Tests
{
    public class ImpresionesTests
    {
        internal static string[] ArchivosTemporales()
        {
            return Directory.GetFiles(Path.GetTempPath()).Where(f => Guid.TryParse(Path.GetFileName(f), out _)).ToArray();
        }

        [Fact]
        public void LaunchAppSinPrevisualizacionRespondeFalloYNoDejaArchivo()
        {
            string[] antes = ArchivosTemporales();
            var peticion = new LaunchAppRequestEntity { File = new byte[] { 1 }, TipoImpresion = TipoImpresionEnum.TODOS_LOS_PERMISOS, Name = "doc" };

            LaunchAppResponseEntity respuesta = new ImpresionesController().LaunchApp(Seguridad.Encriptar(JsonConvert.SerializeObject(peticion)));

            Assert.False(respuesta.EjecucionExitosa);
            Assert.False(string.IsNullOrEmpty(respuesta.Mensaje));
            Assert.Empty(ArchivosTemporales().Except(antes));
        }

        [Fact]
        public void LaunchAppRechazaUnCuerpoSinCifrar()
        {
            Assert.ThrowsAny<FormatException>(() => new ImpresionesController().LaunchApp("{\"Name\":\"doc\"}"));
        }
    }
}
