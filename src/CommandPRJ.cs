using System;
using System.IO;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using System.Windows.Forms;

namespace GISRevitPlugin
{
    [Transaction(TransactionMode.Manual)]
    public class CommandPRJ : IExternalCommand
    {

        /// <summary>
        /// Applies the PRJ in this order: site location, project base point, shared coordinates,
        /// length units. Each step commits its own transaction, so an exception in a later step
        /// leaves the earlier ones applied. Offsets are converted to feet unless the unit name
        /// starts with "foot": a false easting of 500000 m becomes about 1640419.9 ft.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            String prjFilePath;

			//------Abre un explorador de archivos para seleccionar el archivo
			OpenFileDialog openFileDialog = new OpenFileDialog
			{
				Title = "Seleccionar archivo PRJ",
				Filter = "Archivos PRJ (*.prj)|*.prj",
				InitialDirectory = "C:\\"
			};

			// Closing the dialog returns Failed, not Cancelled.
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				prjFilePath = openFileDialog.FileName;
			}
			else
			{
				logger.Log("Archivo .prj no encontrado.", 3);
				return Result.Failed;
			}

			logger.Log("El comando se ha ejecutado.", 0);

            // The file is checked again because it can vanish between the dialog and the read.
            if (!File.Exists(prjFilePath))
            {
                logger.Log("Archivo .prj no encontrado.", 3);
                return Result.Failed;
            }
            // 📌 Pasar la ruta del archivo PRJ al leerlo
            SistemaCoordenadasPRJ sistemaPRJ = new SistemaCoordenadasPRJ().LeerPRJ(prjFilePath);
            // A null result ends the command before any transaction touches the document.
            if (sistemaPRJ != null)
            {
                 logger.Log($"Sistema de Coordenadas: {sistemaPRJ.SistemaCoordenadas}\nDatum: {sistemaPRJ.Datum}\nUnidad Geográfica: {sistemaPRJ.UnidadGeografica}\nUnidad Proyectada: {sistemaPRJ.UnidadProyectada}\nProyección: {sistemaPRJ.Proyeccion}", 1);
            }
            else
            {
                logger.Log("Error leyendo el archivo PRJ", 3);
                return Result.Failed;
            }

            // 🔹 Obtener el documento de Revit
            Document doc = commandData.Application.ActiveUIDocument.Document;

            // 🔹 Aplicar Ubicación Geográfica en Revit
           ConfigurarUbicacionRevit(doc, sistemaPRJ.CentralMeridian, sistemaPRJ.LatitudeOfOrigin);

            // 🔹 Revit guarda las distancias en pies: False_Easting y False_Northing vienen en metros salvo en un PRJ en pies
            double aPies = sistemaPRJ.UnidadProyectada.ToLower().StartsWith("foot") ? 1 : 1 / 0.3048;

            // 🔹 Aplicar Punto Base del Proyecto
            ConfigurarPuntoBaseRevit(doc, sistemaPRJ.FalseEasting * aPies, sistemaPRJ.FalseNorthing * aPies);

            // 🔹 Aplicar Coordenadas Compartidas
            ConfigurarCoordenadasCompartidas(doc, sistemaPRJ.FalseEasting * aPies, sistemaPRJ.FalseNorthing * aPies);

            // 🔹 Ajustar las unidades de Revit
            AjustarUnidadesRevit(doc, sistemaPRJ.UnidadProyectada);

            logger.Log("📌 Sistema de coordenadas configurado correctamente en Revit.", 1);

            return Result.Succeeded;
        }

        private void ConfigurarUbicacionRevit(Document doc, double centralMeridian, double latitudeOrigin)
        {
            using (Transaction tx = new Transaction(doc, "Configurar Ubicación en Revit"))
            {
                tx.Start();

                // 📌 Obtener la ubicación del proyecto
                SiteLocation location = doc.SiteLocation;
                if (location != null)
                {
                    // 📌 Convertir latitud y longitud de grados a radianes
                    location.Latitude = latitudeOrigin * (Math.PI / 180);
                    // SiteLocation takes radians: a central meridian of -3 degrees becomes about
                    // -0.05236.
                    location.Longitude = centralMeridian * (Math.PI / 180);

                    logger.Log($"📌 Ubicación configurada: Latitud {latitudeOrigin}, Longitud {centralMeridian}", 0);
                }
                else
                {
                    logger.Log("❌ No se pudo encontrar la ubicación del proyecto en Revit.", 0);
                }

                // The transaction is committed in both branches. When there is no site location it
                // holds no changes.
                tx.Commit();
            }
        }

        private void ConfigurarPuntoBaseRevit(Document doc, double falseEasting, double falseNorthing)
        {
            using (Transaction tx = new Transaction(doc, "Configurar Punto Base"))
            {
                tx.Start();

                // 📌 Obtener el Punto Base del Proyecto
                FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(BasePoint));
                BasePoint projectBasePoint = null;

                foreach (BasePoint bp in collector)
                {
                    // This parameter is looked up to pick a base point: only the first point that
                    // returns it is edited.
                    if (bp.get_Parameter(BuiltInParameter.BASEPOINT_ANGLETON_PARAM) != null)
                    {
                        projectBasePoint = bp;
                        break;
                    }
                }

                if (projectBasePoint != null)
                {
                    // 📌 Aplicar los valores de FalseEasting y FalseNorthing
                    projectBasePoint.get_Parameter(BuiltInParameter.BASEPOINT_EASTWEST_PARAM).Set(falseEasting);
                    projectBasePoint.get_Parameter(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM).Set(falseNorthing);

                    logger.Log($"📌 Punto Base del Proyecto configurado en X: {falseEasting}, Y: {falseNorthing}", 0);
                }
                else
                {
                    logger.Log("❌ No se encontró el Punto Base del Proyecto en el modelo.", 0);
                }

                tx.Commit();
            }
        }

        private void ConfigurarCoordenadasCompartidas(Document doc, double falseEasting, double falseNorthing)
        {
            using (Transaction tx = new Transaction(doc, "Configurar Coordenadas Compartidas"))
            {
                tx.Start();

                // 📌 Obtener las coordenadas compartidas del proyecto
                ProjectLocation projectLocation = doc.ActiveProjectLocation;
                // This reads the shared position at the internal origin. Elevation and angle are
                // copied into the new position, so only easting and northing change.
                ProjectPosition projectPosition = projectLocation.GetProjectPosition(XYZ.Zero);

                if (projectPosition != null)
                {
                    // 📌 Aplicar los valores del proyecto PRJ a las coordenadas compartidas
                    ProjectPosition newPosition = new ProjectPosition(
                        falseEasting, // Easting
                        falseNorthing, // Northing
                        projectPosition.Elevation, // Mantener elevación
                        projectPosition.Angle // Mantener ángulo
                    );

                    // Anchoring at XYZ.Zero maps the internal origin onto the false easting and
                    // northing in shared coordinates.
                    doc.ActiveProjectLocation.SetProjectPosition(XYZ.Zero, newPosition);

                    logger.Log($"📌 Coordenadas Compartidas configuradas en X: {falseEasting}, Y: {falseNorthing}", 0);
                }
                else
                {
                    logger.Log("❌ No se pudo obtener la posición del proyecto en Revit.", 0);
                }

                tx.Commit();
            }
        }


        /// <summary>
        /// This changes only how lengths are displayed. Revit still stores them in feet, so the
        /// offsets applied earlier are unaffected.
        /// </summary>
        private void AjustarUnidadesRevit(Document doc, string unidadProyectada)
		{
			using (Transaction tx = new Transaction(doc, "Ajustar Unidades a Metros"))
			{
				tx.Start();


				// Convertir la unidad proyectada en el PRJ a un tipo de unidad de Revit (ForgeTypeId)
				ForgeTypeId unidadRevit = UnitTypeId.Meters; // Por defecto, asumimos metros

				// Only exact "meter" and "foot" match, in any case. Any other name keeps meters,
				// although the log shows the PRJ name. The offset conversion uses StartsWith
				// instead, so a name such as "Foot_US" is converted as feet there but displayed
				// here in meters.
				if (unidadProyectada.ToLower() == "meter")
					unidadRevit = UnitTypeId.Meters;
				else if (unidadProyectada.ToLower() == "foot")
					unidadRevit = UnitTypeId.Feet;

				// Crear FormatOptions con la unidad correcta
				FormatOptions formatOptions = new FormatOptions(unidadRevit);

				// Obtener el gestor de unidades de Revit
				Units units = doc.GetUnits();

				// Establecer las opciones de formato para longitud
				units.SetFormatOptions(SpecTypeId.Length, formatOptions);

				// Aplicar los cambios de unidades en Revit
				doc.SetUnits(units);

				logger.Log("📌 Unidades del Proyecto configuradas en: " + unidadProyectada, 0);

				tx.Commit();
			}
		}

    }
}
