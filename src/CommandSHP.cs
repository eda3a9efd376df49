using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using NetTopologySuite.IO;
using NetTopologySuite.Geometries;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Threading;

namespace GISRevitPlugin
{
    [Transaction(TransactionMode.Manual)]
    public class CommandSHP : IExternalCommand
    {
		/// <summary>
		/// Reads every shapefile record and draws it in the active view. Each point, line or
		/// polygon is committed in its own transaction, so records drawn before a failure or a
		/// cancel stay in the model.
		/// </summary>
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			string shapefilePath;

			//------Abre un explorador de archivos para seleccionar el archivo
			OpenFileDialog openFileDialog = new OpenFileDialog
			{
				Title = "Seleccionar archivo SHP",
				Filter = "Archivos SHP (*.shp)|*.shp",
				InitialDirectory = "C:\\"
			};

			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				shapefilePath = openFileDialog.FileName;
			}
			else
			{
				logger.Log("Archivo .shp no encontrado.", 3);
				return Result.Failed;
			}

			logger.Log("El comando se ha ejecutado.", 0);

			if (!File.Exists(shapefilePath))
			{
				logger.Log("Archivo .shp no encontrado.", 3);
				return Result.Failed;
			}

			//-----------------------Iniciar ventana de progreso
			ProgressWindow progressWindow = null;
			ManualResetEvent ventanaCreada = new ManualResetEvent(false);
			// The progress window gets its own STA thread and dispatcher so it keeps repainting
			// and can take the cancel click while this thread runs the import loop.
			Thread progressThread = new Thread(() =>
			{
				progressWindow = new ProgressWindow();
				progressWindow.Show();
				ventanaCreada.Set();
				System.Windows.Threading.Dispatcher.Run(); // Inicia el ciclo de eventos de WPF
			});

			progressThread.SetApartmentState(ApartmentState.STA);
			// As a background thread it cannot keep Revit's process alive if the shutdown below is
			// never reached.
			progressThread.IsBackground = true;
			progressThread.Start();
			// Waiting guarantees progressWindow is assigned before the loop reads it and before
			// finally shuts its dispatcher down.
			ventanaCreada.WaitOne(); // Esperar a que exista la ventana, para poder cerrarla al terminar
			bool isCancelled = false;
			//-------------------------Inicio

			try
            {
                var shapefile = new ShapefileDataReader(shapefilePath, new GeometryFactory());
                int totalFeatures = shapefile.RecordCount;
                int processed = 0;

				while (shapefile.Read())
				{
					//------Inicio: Código para manejar la ventana de progreso.
					processed++;
					// For example, record 3 of 12 gives 25.
					int progress = (int)((processed / (double)totalFeatures) * 100);
					// Verificar si se ha cancelado antes de continuar
					if (progressWindow?.CancelRequested == true)
					{
						logger.Log("🚫 Importación cancelada por el usuario.", 2);

						// Cerrar la ventana de progreso si sigue abierta
						progressWindow?.Dispatcher.InvokeShutdown();
						// After the break, finally runs this shutdown and join again. Joining a
						// thread that has already ended returns at once.
						progressThread.Join();

						// Restaurar el cursor
						System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

						// Marcar la importación como cancelada para que no muestre mensaje de éxito
						isCancelled = true;
						// ❌ Salir del bucle en lugar de `return`
						break;

					}

					// ✅ Actualizar barra de progreso en el hilo de la ventana
					progressWindow?.Dispatcher.Invoke(() =>
					{
						// WPF controls can only be touched on their owning thread. Invoke is
						// synchronous, so the values shown are the current ones.
						progressWindow.UpdateProgress(progress, $"Importando {processed} de {totalFeatures}...");
					});
					//------Final: Código para manejar la ventana de progreso.

					var geometry = shapefile.Geometry;
					// Obtener la vista activa
					Document doc = commandData.Application.ActiveUIDocument.Document;
					// The active view and document are read again for every record.
					Autodesk.Revit.DB.View view = doc.ActiveView;

					// Registrar el tipo de vista activa
					logger.Log($"Vista activa: {doc.ActiveView.Name}, Tipo: {doc.ActiveView.ViewType}");

					// Si la vista no es válida, registra el error y detén la ejecución
					if (!(view is ViewPlan) && !(view is View3D))
					{
						logger.Log("Error: Debe estar en una vista de plano o 3D para dibujar líneas.");
						// Returning here still runs finally, which closes the window. Records
						// already drawn are kept.
						return Result.Failed;
					}

					// Crear Sketch Plane antes de dibujar la línea
					SketchPlane sketchPlane = view.SketchPlane ?? CrearSketchPlane(doc, view);
					logger.Log($"SketchPlane creado - ID: {sketchPlane.Id}, Nombre: {sketchPlane.Name ?? "N/A"}, " +
							   $"Normal: ({sketchPlane.GetPlane().Normal.X}, {sketchPlane.GetPlane().Normal.Y}, {sketchPlane.GetPlane().Normal.Z})");

					if (geometry is NetTopologySuite.Geometries.Point point)
					{
						logger.Log("Crear Punto");
						CrearPuntoEnRevit(commandData, point);
					}
					else if (geometry is LineString line)
					{
						logger.Log("Crear Linea");
						CrearLíneaEnRevit(commandData, line, sketchPlane, false);
					}
					else if (geometry is Polygon polygon)
					{
						logger.Log("Crear Poligono");
						CrearPoligonoEnRevit(commandData, polygon, sketchPlane);
					}
					else if (geometry is MultiPoint multiPoint)
					{
						logger.Log("Crear Puntos");
						foreach (NetTopologySuite.Geometries.Point parte in multiPoint.Geometries)
							CrearPuntoEnRevit(commandData, parte);
					}
					else if (geometry is MultiLineString multiLine)
					{
						logger.Log("Crear Lineas");
						foreach (LineString parte in multiLine.Geometries)
							CrearLíneaEnRevit(commandData, parte, sketchPlane, false);
					}
					else if (geometry is MultiPolygon multiPolygon)
					{
						logger.Log("Crear Poligonos");
						foreach (Polygon parte in multiPolygon.Geometries)
							CrearPoligonoEnRevit(commandData, parte, sketchPlane);
					}
				}
			}
			catch(Exception ex)
            {
                // Any exception ends the whole import. Geometry committed for earlier records is
                // kept.
                logger.Log("Error al leer el shapefile: " + ex.Message);
                return Result.Failed;
            }
			finally
			{
				// ✅ Asegurar que la ventana se cierre
				progressWindow?.Dispatcher.InvokeShutdown();
				progressThread.Join(); // ✅ Esperar a que termine el hilo antes de continuar
			}
			// 🔹 Restaurar el cursor después de finalizar la importación
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

			if (isCancelled)
			{
				return Result.Cancelled; // 🚫 No mostrar mensaje de éxito si se canceló
			}

			logger.Log("SHP Importado Correctamente", 1);
			return Result.Succeeded;
        }

        /// <summary>
        /// Rounds to three decimals in meters, subtracts the fixed offsets, then converts to feet.
        /// For example, (664123.4567, 4210050.1) becomes (123.457, 50.1) m, then about (405.043,
        /// 164.370) ft. Z is rounded and converted but not shifted.
        /// </summary>
        private XYZ RedondearCoordenadas(XYZ punto)
        {
            double x = Math.Round(punto.X, 3);
            double y = Math.Round(punto.Y, 3);
            double z = Math.Round(punto.Z, 3);

            // Desplazar las coordenadas respecto al origen fijo
            x-=664000;
			y-=4210000;
			logger.Log($"Redondea Punto:{punto.X}/{punto.Y}/{punto.Z} --> {x}/{y}/{z}");

			// Las coordenadas del shapefile están en metros y Revit trabaja en pies
			return new XYZ(x / 0.3048, y / 0.3048, z / 0.3048);
        }

		// Función para crear un SketchPlane si no existe
		private SketchPlane CrearSketchPlane(Document doc, Autodesk.Revit.DB.View view)
		{
			// 🔹 Comprobar si es un SketchPlane y el tipo de vista
			logger.Log("Crear SketchPlane");

			using (Transaction trans = new Transaction(doc, "Crear SketchPlane"))
			{
				trans.Start();

				// 🔹 Definir la normal del plano según el tipo de vista
				Plane plane;
				// Plan views get a horizontal plane at Z=0, matching the Z=0 the callers give
				// every vertex. Other views use a plane through the view origin, facing the view
				// direction.
				if (view is ViewPlan)
				{
					plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero); // Vista en planta
				}
				else
				{
					plane = Plane.CreateByNormalAndOrigin(view.ViewDirection, view.Origin); // Vista 3D o alzado
				}

				// 🔹 Crear SketchPlane
				SketchPlane sketchPlane = SketchPlane.Create(doc, plane);

				// The plane is committed in its own transaction, so it remains even if the drawing
				// that uses it fails.
				trans.Commit();

				logger.Log($"SketchPlane creado - ID: {sketchPlane.Id}, Normal: ({plane.Normal.X}, {plane.Normal.Y}, {plane.Normal.Z})");

				return sketchPlane;
			}
		}

		// Función para proyectar un punto en un plano dado
		private XYZ ProyectarPuntoEnPlano(XYZ punto, SketchPlane sketchPlane)
		{
			Plane plano = sketchPlane.GetPlane();
			// This is the signed distance along the unit normal, and subtracting it drops the
			// point onto the plane. With plane z=0 and point (1,2,5), the distance is 5 and the
			// result is (1,2,0).
			double distancia = plano.Normal.DotProduct(punto - plano.Origin);
			return punto - (distancia * plano.Normal);
		}

		
		/// <summary>
		/// This runs once per point. After the family exists, only the lookup runs. It returns null
		/// when the template is missing or creation or loading fails, and the caller then skips
		/// that point.
		/// </summary>
		private FamilySymbol GetOrCreatePointFamily(Document doc)
		{
			string familyName = "PuntoGenerico";
			logger.Log($"🔍 Buscando la familia '{familyName}' en el documento...");

			// 🔹 Buscar la familia en el documento
			FamilySymbol pointType = new FilteredElementCollector(doc)
				.OfClass(typeof(FamilySymbol))
				.Cast<FamilySymbol>()
				.FirstOrDefault(fs => fs.Family.Name == familyName);

			if (pointType != null)
			{
				logger.Log($"✅ La familia '{familyName}' ya existe en el modelo.");
				return pointType;
			}

			logger.Log($"⚠️ No se encontró la familia '{familyName}', se procederá a crearla.");

			// 🔹 Usar la plantilla de "Modelo genérico"
			string templatePath = @"C:\ProgramData\Autodesk\RVT 2023\Family Templates\Spanish\Modelo genérico métrico.rft";

			if (!File.Exists(templatePath))
			{
				logger.Log("❌ No se encontró la plantilla de familia en: " + templatePath, 3);
				return null;
			}

			// 🔹 Crear nueva familia basada en esta plantilla
			Autodesk.Revit.ApplicationServices.Application app = doc.Application;
			// The family is a separate document with its own transactions, built while no
			// transaction is open on the project.
			Document familyDoc = app.NewFamilyDocument(templatePath);

			// 🔹 Agregar la geometría del punto a la familia
			using (Transaction tx = new Transaction(familyDoc, "Crear Geometría del Punto"))
			{
				tx.Start();

				try
				{
					// 🔹 Definir un plano de trabajo para la extrusión
					Plane plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
					SketchPlane sketchPlane = SketchPlane.Create(familyDoc, plane);

					// 🔹 Crear cuatro líneas que formen un cuadrado
					CurveArray curveArray = new CurveArray();
					// Internal units are feet: this is a 0.2 ft (about 61 mm) square, extruded 0.2
					// ft below.
					curveArray.Append(Line.CreateBound(new XYZ(-0.1, -0.1, 0), new XYZ(0.1, -0.1, 0)));
					curveArray.Append(Line.CreateBound(new XYZ(0.1, -0.1, 0), new XYZ(0.1, 0.1, 0)));
					curveArray.Append(Line.CreateBound(new XYZ(0.1, 0.1, 0), new XYZ(-0.1, 0.1, 0)));
					curveArray.Append(Line.CreateBound(new XYZ(-0.1, 0.1, 0), new XYZ(-0.1, -0.1, 0)));

					// 🔹 Convertir el CurveArray en CurveArrArray
					CurveArrArray curveArrayArray = new CurveArrArray();
					curveArrayArray.Append(curveArray);

					// 🔹 Extruir
					familyDoc.FamilyCreate.NewExtrusion(true, curveArrayArray, sketchPlane, 0.2);

					tx.Commit();
					logger.Log("✅ Geometría del punto creada en la familia.");
				}
				catch (Exception ex)
				{
					tx.RollBack();
					logger.Log($"❌ Error creando la geometría de la familia: {ex.Message}", 3);
					return null;
				}
			}

			// 🔹 Guardar la familia temporalmente en disco (sobrescribe la de una importación anterior)
			string tempFamilyPath = Path.Combine(Path.GetTempPath(), "PuntoGenerico.rfa");
			// The fixed name means each creation overwrites the file left by an earlier import.
			familyDoc.SaveAs(tempFamilyPath, new SaveAsOptions { OverwriteExistingFile = true });
			// SaveAs has already written the file, so closing without saving loses nothing.
			familyDoc.Close(false);
			logger.Log($"📁 Familia guardada en {tempFamilyPath}");

			// 🔹 Cargar la familia en el proyecto
			using (Transaction tx = new Transaction(doc, "Cargar Familia de Punto"))
			{
				tx.Start();
				if (doc.LoadFamily(tempFamilyPath, out Family loadedFamily))
				{
					logger.Log($"✅ Familia '{familyName}' cargada correctamente en el documento.");
				}
				else
				{
					logger.Log($"❌ Error al cargar la familia '{familyName}'.", 3);
					tx.RollBack();
					return null;
				}
				tx.Commit();
			}

			// 🔹 Buscar el tipo de familia recién cargado
			pointType = new FilteredElementCollector(doc)
				.OfClass(typeof(FamilySymbol))
				.Cast<FamilySymbol>()
				.FirstOrDefault(fs => fs.Family.Name == familyName);

			if (pointType == null)
			{
				logger.Log($"❌ La familia '{familyName}' se cargó pero no se encontró en el modelo.", 3);
				return null;
			}

			logger.Log($"✅ Familia '{familyName}' lista para ser usada.");
			return pointType;
		}





		private void CrearPuntoEnRevit(ExternalCommandData commandData, NetTopologySuite.Geometries.Point point)
		{
			Document doc = commandData.Application.ActiveUIDocument.Document;

			logger.Log("Iniciando la creación del punto en Revit.");

			//Redondear Coordenadas
			XYZ puntoOriginal = new XYZ(point.X, point.Y, point.Z);
			XYZ puntoRedondeado = RedondearCoordenadas(puntoOriginal);


			// Obtener o crear la familia de puntos
			FamilySymbol pointType = GetOrCreatePointFamily(doc);

			if (pointType == null)
			{
				logger.Log("❌ No se encontró un símbolo de familia válido para los puntos.", 3);
				return;
			}

			using (Transaction tx = new Transaction(doc, "Crear Punto"))
			{
				tx.Start();
				try
				{
					// Z is forced to 0. For 2D shapefiles, point.Z is NaN, so the rounded Z cannot
					// be used.
					XYZ location = new XYZ(puntoRedondeado.X, puntoRedondeado.Y, 0); // Mantener Z en 0

					// Activar la familia solo si es necesario
					if (!pointType.IsActive)
					{
						pointType.Activate();
						doc.Regenerate();
					}

					// If placement fails, it is rolled back and logged, and the import goes on
					// with the next record.
					doc.Create.NewFamilyInstance(location, pointType, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
					tx.Commit();

					logger.Log($"✅ Punto insertado en ({location.X}, {location.Y}, 0)");
				}
				catch (Exception ex)
				{
					tx.RollBack();
					logger.Log("❌ Error al crear el punto en Revit: " + ex.Message, 3);
				}
			}
		}





		// Función para verificar si una curva está en el plano
		private bool EstaEnElPlano(Curve curve, SketchPlane sketchPlane)
		{
			Plane plano = sketchPlane.GetPlane();
			XYZ p1 = curve.GetEndPoint(0);
			XYZ p2 = curve.GetEndPoint(1);

			// Both endpoints must lie within 1e-6 ft of the plane. Since they were just projected,
			// this only rejects numeric drift.
			return Math.Abs(plano.Normal.DotProduct(p1 - plano.Origin)) < 1e-6 &&
				   Math.Abs(plano.Normal.DotProduct(p2 - plano.Origin)) < 1e-6;
		}



		/// <summary>
		/// When tieneTransaccionActiva is true, the caller owns an open transaction, and this
		/// method neither starts nor commits one. When false, it opens its own with warnings
		/// suppressed.
		/// </summary>
		private void CrearLíneaEnRevit(ExternalCommandData commandData, LineString line, SketchPlane sketchPlane, bool tieneTransaccionActiva = false)
		{
			Document doc = commandData.Application.ActiveUIDocument.Document;

			Transaction tx = null;

			if (!tieneTransaccionActiva)
			{
				//------- Suprimir ventanas de error al crear las líneas
				tx = new Transaction(doc, "Crear Línea");
				tx.Start();
				FailureHandlingOptions failureOptions = tx.GetFailureHandlingOptions();
				failureOptions.SetFailuresPreprocessor(new SupresorDeErrores()); // 🔹 Suprimir ventana de error
				tx.SetFailureHandlingOptions(failureOptions);
			}
			//------
			for (int i = 0; i < line.NumPoints - 1; i++)
			{
				// Z is set to 0 before rounding, so the line vertices' own Z values are ignored.
				XYZ startPoint = new XYZ(line.GetPointN(i).X, line.GetPointN(i).Y, 0);
				XYZ endPoint = new XYZ(line.GetPointN(i + 1).X, line.GetPointN(i + 1).Y, 0);

				// Redondear coordenadas
				startPoint = RedondearCoordenadas(startPoint);
				endPoint = RedondearCoordenadas(endPoint);

				// Proyectar puntos en el plano
				startPoint = ProyectarPuntoEnPlano(startPoint, sketchPlane);
				endPoint = ProyectarPuntoEnPlano(endPoint, sketchPlane);

				// 🔹 Verificar la longitud del segmento
				double longitud = startPoint.DistanceTo(endPoint);
				logger.Log($"Crea Línea: Segmento de longitud {longitud}");

				// Segments at or below Revit's short-curve tolerance are skipped without a log
				// entry, since CreateBound rejects curves that short.
				if (longitud > doc.Application.ShortCurveTolerance)
				{

					// 🔹 Primero, comprobar si es muy pequeña
					if (startPoint.IsAlmostEqualTo(endPoint))
					{
						logger.Log("Se ha omitido una línea por tener puntos demasiado cercanos.");
						continue; // ⛔ Evita intentar crear una línea demasiado pequeña
					}

					// 🔹 Si no es una línea demasiado pequeña, intentar crearla normalmente
					logger.Log("Crea Línea: CreateBound");
					Autodesk.Revit.DB.Line revitLine = Autodesk.Revit.DB.Line.CreateBound(startPoint, endPoint);
					// 🔹 Verificar que la línea está en el plano antes de dibujarla
					if (!EstaEnElPlano(revitLine, sketchPlane))
					{
						logger.Log("Error: La línea no está en el plano del SketchPlane. Se omite.");
						continue; // ⛔ Evita dibujar líneas en planos incorrectos
					}

					logger.Log($"Crea Línea: NewModelCurve en SketchPlane ID {sketchPlane.Id}");
					doc.Create.NewModelCurve(revitLine, sketchPlane);
				}
			}

			if (!tieneTransaccionActiva)
			{
				tx.Commit();
			}
		}

		private void CrearPoligonoEnRevit(ExternalCommandData commandData, Polygon polygon, SketchPlane sketchPlane)
		{
			Document doc = commandData.Application.ActiveUIDocument.Document;

			logger.Log("Iniciando la creación del polígono en Revit.");

			using (Transaction tx = new Transaction(doc, "Crear Polígono"))
			{
				tx.Start();

				// Suprimir ventanas de error si las líneas son demasiado cortas
				FailureHandlingOptions failureOptions = tx.GetFailureHandlingOptions();
				failureOptions.SetFailuresPreprocessor(new SupresorDeErrores());
				tx.SetFailureHandlingOptions(failureOptions);

				// Obtener los puntos del anillo exterior del polígono
				Coordinate[] coordenadas = polygon.ExteriorRing.Coordinates;

				// Dibujar cada línea entre los puntos del polígono
				for (int i = 0; i < coordenadas.Length - 1; i++)
				{
					// The exterior ring is closed: its last coordinate repeats the first, so a
					// square ring of 5 coordinates gives 4 segments. Interior rings (holes) are
					// not drawn.
					var start = coordenadas[i];
					var end = coordenadas[i + 1];

					// Crear una LineString temporal para dibujar cada segmento del polígono
					LineString linea = new LineString(new Coordinate[] { start, end });

					logger.Log($"Creando línea desde ({start.X}, {start.Y}) hasta ({end.X}, {end.Y})");

					// True because this method's transaction is already open, and starting another
					// on the same document would throw.
					CrearLíneaEnRevit(commandData, linea, sketchPlane, true);
				}

				tx.Commit();
				logger.Log("Polígono creado exitosamente.");
			}
		}

		// Elimina los avisos generados durante la transacción
		private class SupresorDeErrores : IFailuresPreprocessor
		{
			/// <summary>
			/// Every reported message is passed to DeleteWarning. Returning Continue lets the
			/// commit go ahead without a dialog.
			/// </summary>
			public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
			{
				IList<FailureMessageAccessor> failures = failuresAccessor.GetFailureMessages();
				foreach (FailureMessageAccessor failure in failures)
				{
					failuresAccessor.DeleteWarning(failure);
				}
				return FailureProcessingResult.Continue;
			}
		}

	}
}
