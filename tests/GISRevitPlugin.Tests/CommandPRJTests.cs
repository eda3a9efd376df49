using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace GISRevitPlugin.Tests
{
	// "Leer Proyección" como lo ejecuta Revit al pulsar el botón: se contestan el diálogo de archivo y los mensajes
	public class CommandPRJTests
	{
		private const string Etrs89Utm30N = "PROJCS[\"ETRS_1989_UTM_Zone_30N\",GEOGCS[\"GCS_ETRS_1989\",DATUM[\"D_ETRS_1989\",SPHEROID[\"GRS_1980\",6378137.0,298.257222101]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]],PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"False_Easting\",500000.0],PARAMETER[\"False_Northing\",0.0],PARAMETER[\"Central_Meridian\",-3.0],PARAMETER[\"Scale_Factor\",0.9996],PARAMETER[\"Latitude_Of_Origin\",0.0],UNIT[\"Meter\",1.0]]";

		private static readonly string LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RevitPluginLog.txt");

		[Fact]
		public void LeerProyeccion_ConfiguraUbicacionPuntoBaseCoordenadasYUnidades()
		{
			// Sets an earlier shared position so the asserts can tell the fields the command
			// overwrites from the elevation and angle it keeps.
			var (resultado, doc, log) = Ejecutar(Etrs89Utm30N, d =>
				d.ActiveProjectLocation.SetProjectPosition(XYZ.Zero, new ProjectPosition(1, 2, 12.5, 0.3)));

			Assert.Equal(Result.Succeeded, resultado);
			Assert.Equal(0, doc.SiteLocation.Latitude, 9);
			// Latitude_Of_Origin 0.0 and Central_Meridian -3.0 in the WKT end up in radians: 0 and
			// -3·π/180.
			Assert.Equal(-3 * Math.PI / 180, doc.SiteLocation.Longitude, 9);
			// False_Easting en metros, guardado en pies
			Assert.Equal(new[] { 1640419.948, 0 }, PuntoBase(doc).Select(v => Math.Round(v, 3)));
			ProjectPosition posicion = doc.ActiveProjectLocation.GetProjectPosition(XYZ.Zero);
			// 500000 m / 0.3048 = 1640419.9475 ft, rounded to 1640419.948; the 12.5 and 0.3 from
			// the preparation step must come through unchanged.
			Assert.Equal(new[] { 1640419.948, 0, 12.5, 0.3 }, new[] { Math.Round(posicion.EastWest, 3), posicion.NorthSouth, posicion.Elevation, posicion.Angle });
			Assert.Equal(UnitTypeId.Meters.TypeId, UnidadLongitud(doc));
			Assert.Contains("Sistema de Coordenadas: ETRS_1989_UTM_Zone_30N\nDatum: D_ETRS_1989\nUnidad Geográfica: Degree\nUnidad Proyectada: Meter\nProyección: Transverse_Mercator", log.Replace("\r", ""));
			Assert.Contains("Sistema de coordenadas configurado correctamente en Revit.", log);
		}

		[Fact]
		public void CancelarDialogo_DevuelveFailedYNoTocaElDocumento()
		{
			var (resultado, doc, log) = Ejecutar(null);

			Assert.Equal(Result.Failed, resultado);
			Assert.Contains("Archivo .prj no encontrado.", log);
			// The default latitude of a new project is still there, which shows the cancelled run
			// changed nothing.
			Assert.Equal(40.4168 * Math.PI / 180, doc.SiteLocation.Latitude, 9);
		}

		[Fact]
		public void PrjEnPiesConLatitudSurYFalseNorthingNegativo_PoneUnidadEnPiesYValoresNegativos()
		{
			// Builds a projected system in feet with a southern origin and a negative false
			// northing from the metre WKT by plain text replacement.
			string prj = Etrs89Utm30N.Replace("\"False_Northing\",0.0", "\"False_Northing\",-100000.0").Replace("\"Latitude_Of_Origin\",0.0", "\"Latitude_Of_Origin\",-33.5").Replace("UNIT[\"Meter\",1.0]", "UNIT[\"Foot\",0.3048]");

			var (resultado, doc, _) = Ejecutar(prj);

			Assert.Equal(Result.Succeeded, resultado);
			Assert.Equal(UnitTypeId.Feet.TypeId, UnidadLongitud(doc));
			Assert.Equal(-33.5 * Math.PI / 180, doc.SiteLocation.Latitude, 9);
			// In feet the values are stored as read, with no division by 0.3048: 500000 and
			// -100000.
			Assert.Equal(new[] { 500000.0, -100000 }, PuntoBase(doc));
			ProjectPosition posicion = doc.ActiveProjectLocation.GetProjectPosition(XYZ.Zero);
			Assert.Equal(new[] { 500000.0, -100000 }, new[] { posicion.EastWest, posicion.NorthSouth });
		}

		[Fact]
		public void PrjSinParametrosDeProyeccion_LeeCerosYDejaMetros()
		{
			// A plain GEOGCS with no PROJCS, so there is no projection, false easting or false
			// northing to read.
			string prj = "GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137.0,298.257223563]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]]";

			var (resultado, doc, _) = Ejecutar(prj);

			Assert.Equal(Result.Succeeded, resultado);
			Assert.Equal(new[] { 0.0, 0 }, new[] { doc.SiteLocation.Latitude, doc.SiteLocation.Longitude });
			Assert.Equal(new[] { 0.0, 0 }, PuntoBase(doc));
			ProjectPosition posicion = doc.ActiveProjectLocation.GetProjectPosition(XYZ.Zero);
			Assert.Equal(new[] { 0.0, 0 }, new[] { posicion.EastWest, posicion.NorthSouth });
			Assert.Equal(UnitTypeId.Meters.TypeId, UnidadLongitud(doc));
		}

		private static double[] PuntoBase(Document doc)
		{
			// Single also fails the test if the command added a second base point.
			BasePoint punto = new FilteredElementCollector(doc).OfClass(typeof(BasePoint)).Cast<BasePoint>().Single();
			return new[] { punto.get_Parameter(BuiltInParameter.BASEPOINT_EASTWEST_PARAM).AsDouble(), punto.get_Parameter(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM).AsDouble() };
		}

		private static string UnidadLongitud(Document doc) => doc.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId().TypeId;

		// Ejecuta el comando sobre un proyecto nuevo; con prj null se cancela el diálogo de archivo.
		// Devuelve el resultado, el documento y lo que el comando escribió en RevitPluginLog.txt
		private static (Result, Document, string) Ejecutar(string prj, Action<Document> preparar = null)
		{
			string ruta = null;
			if (prj != null)
			{
				ruta = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prj");
				File.WriteAllText(ruta, prj);
			}
			RevitApp app = new RevitApp();
			Document doc = app.NewProjectDocument(Autodesk.Revit.ApplicationServices.UnitSystem.Metric);
			if (preparar != null)
			{
				using (Transaction tx = new Transaction(doc, "Preparar"))
				{
					tx.Start();
					preparar(doc);
					tx.Commit();
				}
			}
			ExternalCommandData datos = new ExternalCommandData(new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) });
			// Remembers the log's current length so that only the lines written by this run are
			// read back.
			long inicioLog = File.Exists(LogPath) ? new FileInfo(LogPath).Length : 0;

			Form atendida = null;
			// The WinForms timer ticks through the message loop that keeps running while a form is
			// modal, so it can answer every 300 ms while Execute is waiting.
			Timer timer = new Timer { Interval = 300 };
			timer.Tick += (s, e) =>
			{
				Form ventana = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault();
				// Skips the form that was already answered so that one window is not clicked twice
				// on later ticks.
				if (ventana == null || ventana == atendida)
					return;
				atendida = ventana;
				List<Control> controles = Controles(ventana).ToList();
				// A form whose controls include an exact ComboBox is treated as the file dialog:
				// the path, or an empty name when prj is null, is typed in and Open or Cancel is
				// pressed. Any other form gets its first button clicked.
				if (controles.LastOrDefault(c => c.GetType() == typeof(ComboBox)) is ComboBox nombreArchivo)
				{
					nombreArchivo.Text = ruta ?? "";
					controles.OfType<Button>().First(b => b.Text == (ruta != null ? "Open" : "Cancel")).PerformClick();
				}
				else
					controles.OfType<Button>().First().PerformClick();
			};
			timer.Start();
			string mensaje = "";
			Result resultado = new CommandPRJ().Execute(datos, ref mensaje, new ElementSet());
			timer.Stop();

			// FileShare.ReadWrite lets the log open even while another handle still has it open
			// for writing.
			using (FileStream log = new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				log.Seek(inicioLog, SeekOrigin.Begin);
				return (resultado, doc, new StreamReader(log).ReadToEnd());
			}
		}

		/// <summary>
		/// Flattens the control tree depth first, listing each parent before its children.
		/// </summary>
		private static IEnumerable<Control> Controles(Control padre) =>
			padre.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controles(c)));
	}
}
