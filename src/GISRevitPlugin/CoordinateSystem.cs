/*
 * Reads a WKT .prj file and turns its coordinate system name, datum, ellipsoid, units, projection
 * and projection parameters into one SistemaCoordenadasPRJ object. LeerPRJ reads the whole file as
 * text, runs one regular expression per value through ExtraerTexto or ExtraerNumero, and hands the
 * results to the full constructor. Missing text values come back null and missing numbers 0, so
 * callers cannot tell an absent parameter from a real zero.
 */
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace GISRevitPlugin
{
    public class SistemaCoordenadasPRJ
    {
        public string SistemaCoordenadas { get; set; }
        public string Datum { get; set; }
        public string Elipsoide { get; set; }
        public double SemiejeMayor { get; set; }
        public double InversoAchatamiento { get; set; }
        public string UnidadGeografica { get; set; }
        public string UnidadProyectada { get; set; }
        public string Proyeccion { get; set; }
        public double FalseEasting { get; set; }
        public double FalseNorthing { get; set; }
        public double CentralMeridian { get; set; }
        public double ScaleFactor { get; set; }
        public double LatitudeOfOrigin { get; set; }

        public SistemaCoordenadasPRJ() { }

        public SistemaCoordenadasPRJ(string sistema, string datum, string elipsoide, double semiejeMayor, double inversoAchatamiento,
                                     string unidadGeografica, string unidadProyectada, string proyeccion,
                                     double falseEasting, double falseNorthing, double centralMeridian,
                                     double scaleFactor, double latitudeOfOrigin)
        {
            SistemaCoordenadas = sistema;
            Datum = datum;
            Elipsoide = elipsoide;
            SemiejeMayor = semiejeMayor;
            InversoAchatamiento = inversoAchatamiento;
            UnidadGeografica = unidadGeografica;
            UnidadProyectada = unidadProyectada;
            Proyeccion = proyeccion;
            FalseEasting = falseEasting;
            FalseNorthing = falseNorthing;
            CentralMeridian = centralMeridian;
            ScaleFactor = scaleFactor;
            LatitudeOfOrigin = latitudeOfOrigin;
        }

        /// <summary>
        /// Ignores the instance's own properties and builds a new object. A missing path is logged
        /// at level 3, which also shows an error message box, and then null is returned.
        /// </summary>
        public SistemaCoordenadasPRJ LeerPRJ(string prjFilePath)
        {
            if (!File.Exists(prjFilePath))
            {
                logger.Log("No se encontró el archivo .prj.", 3);
                return null;
            }

            string prjContent = File.ReadAllText(prjFilePath);

            // Extraer valores con expresiones regulares
            string unidadGeografica = ExtraerTexto(prjContent, "GEOGCS\\[.*?UNIT\\[\"(.*?)\"");
            // Every UNIT name in the text is matched and the last one is kept. For
            // GEOGCS[...UNIT["Degree",...]],...UNIT["Meter",1], the geographic unit is "Degree"
            // and this one is "Meter". With no UNIT at all, the result is "Desconocido" rather
            // than null.
            var unidades = Regex.Matches(prjContent, @"UNIT\[""(.*?)""");
            string unidadProyectada = unidades.Count > 0 ? unidades[unidades.Count - 1].Groups[1].Value : "Desconocido";
            string sistemaCoordenadas = ExtraerTexto(prjContent, "PROJCS\\[\"(.*?)\"");
            string datum = ExtraerTexto(prjContent, "DATUM\\[\"(.*?)\"");
            string elipsoide = ExtraerTexto(prjContent, "SPHEROID\\[\"(.*?)\"");
            // The first number after the quoted ellipsoid name is the semi-major axis, and the
            // number after the next comma is the inverse flattening. For example,
            // SPHEROID["GRS_1980",6378137.0,298.257222101] yields 6378137.0 and 298.257222101.
            double semiejeMayor = ExtraerNumero(prjContent, "SPHEROID\\[\".*?\",([0-9.]+)");
            double inversoAchatamiento = ExtraerNumero(prjContent, "SPHEROID\\[\".*?\",[0-9.]+,([0-9.]+)");
            string proyeccion = ExtraerTexto(prjContent, "PROJECTION\\[\"(.*?)\"");
            // Parameter names are matched case-sensitively and exactly as written, so
            // "false_easting" would leave this value at 0.
            double falseEasting = ExtraerNumero(prjContent, "PARAMETER\\[\"False_Easting\",([-0-9.]+)");
            double falseNorthing = ExtraerNumero(prjContent, "PARAMETER\\[\"False_Northing\",([-0-9.]+)");
            double centralMeridian = ExtraerNumero(prjContent, "PARAMETER\\[\"Central_Meridian\",([-0-9.]+)");
            double scaleFactor = ExtraerNumero(prjContent, "PARAMETER\\[\"Scale_Factor\",([0-9.]+)");
            double latitudeOfOrigin = ExtraerNumero(prjContent, "PARAMETER\\[\"Latitude_Of_Origin\",([-0-9.]+)");
            
            // Retornar los valores en una clase
            return new SistemaCoordenadasPRJ(sistemaCoordenadas, datum, elipsoide, semiejeMayor, inversoAchatamiento,
                                             unidadGeografica, unidadProyectada, proyeccion,
                                             falseEasting, falseNorthing, centralMeridian,
                                             scaleFactor, latitudeOfOrigin);
        }

        private string ExtraerTexto(string texto, string patron)
        {
            // Only the first match is used, and its first capture group is returned. Without
            // RegexOptions.Singleline, .*? cannot cross a line break, so a keyword and the value
            // it reads must be on the same line.
            Match match = Regex.Match(texto, patron);
            return match.Success ? match.Groups[1].Value : null;
        }

        private double ExtraerNumero(string texto, string patron)
        {
            Match match = Regex.Match(texto, patron);
            // InvariantCulture makes "." the decimal separator whatever the machine locale. A
            // capture like "1.2.3", which the character class allows, makes double.Parse throw
            // FormatException.
            return match.Success ? double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
        }
    }
}
