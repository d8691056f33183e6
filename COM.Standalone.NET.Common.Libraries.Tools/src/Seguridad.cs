using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace COM.Standalone.NET.Common.Libraries.Tools
{
    /// <summary>
    /// Cifrado simétrico (AES) de las cadenas que viajan entre la consola web, el servicio y la
    /// previsualización, y el token del servicio
    /// </summary>
    public static class Seguridad
    {
        private static readonly byte[] _llave = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("COM.Standalone.NET.Seguridad.BridgeRunt2.0"));

        /// <summary>
        /// Cifra el texto y lo retorna en Base64, con el vector de inicio al frente
        /// </summary>
        /// <param name="texto">Texto plano</param>
        /// <returns>Texto cifrado en Base64</returns>
        public static string Encriptar(string texto)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = _llave;
                using (MemoryStream salida = new MemoryStream())
                {
                    salida.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream cifrado = new CryptoStream(salida, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] datos = Encoding.UTF8.GetBytes(texto);
                        cifrado.Write(datos, 0, datos.Length);
                    }
                    return Convert.ToBase64String(salida.ToArray());
                }
            }
        }

        /// <summary>
        /// Descifra un texto producido por <see cref="Encriptar"/>; un texto que no lo es falla
        /// </summary>
        /// <param name="textoCifrado">Texto cifrado en Base64</param>
        /// <returns>Texto plano</returns>
        public static string DesEncriptar(string textoCifrado)
        {
            byte[] datos = Convert.FromBase64String(textoCifrado);
            using (Aes aes = Aes.Create())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(datos, iv, iv.Length);
                aes.Key = _llave;
                aes.IV = iv;
                using (ICryptoTransform descifrador = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(descifrador.TransformFinalBlock(datos, iv.Length, datos.Length - iv.Length));
                }
            }
        }

        /// <summary>
        /// Token Bearer para el servicio RUNT, tomado del valor uuid de la compañía en el registro
        /// </summary>
        /// <returns>El token</returns>
        public static string GetBearerToken()
        {
            return RegistryTools.GetCompanyValue(RegistryTools.CompanyValueEnum.uuid);
        }
    }
}
