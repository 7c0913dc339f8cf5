using System;
using System.IO;

namespace Alpha.EnviarPdf
{
    /// <summary>
    /// Reads values from an .ini file. Section and key names are matched without regard to case.
    /// </summary>
    public class IniFile
    {
        private readonly string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Returns the value of key in [section], or an empty string when the file, the section or
        /// the key is missing.
        /// </summary>
        public string Read(string key, string section)
        {
            if (!File.Exists(path))
            {
                return "";
            }
            bool enSeccion = false;
            foreach (string linea in File.ReadAllLines(path))
            {
                string texto = linea.Trim();
                if (texto.StartsWith("[") && texto.EndsWith("]"))
                {
                    enSeccion = string.Equals(texto.Substring(1, texto.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (enSeccion)
                {
                    int igual = texto.IndexOf('=');
                    if (igual > 0 && string.Equals(texto.Substring(0, igual).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return texto.Substring(igual + 1).Trim();
                    }
                }
            }
            return "";
        }
    }
}
