// RevitHost: programa corto que hace aquí el papel de Revit, que no se puede tener. Lee el manifiesto
// GISRevitPlugin.addin, abre un proyecto nuevo en el stand-in de la API y ejecuta la clase que se le indica:
// la aplicación (OnStartup, y muestra la cinta creada) o un comando, como cuando se pulsa su botón.
// Después muestra el resultado y lo que contiene el documento.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.WriteLine("Uso: RevitHost.exe <nombre completo de la clase>, p. ej. GISRevitPlugin.CommandPRJ");
				return 2;
			}
			string carpeta = AppDomain.CurrentDomain.BaseDirectory;
			string ensamblado = XDocument.Load(Path.Combine(carpeta, "GISRevitPlugin.addin")).Descendants("Assembly").First().Value;
			object instancia = Activator.CreateInstance(Assembly.LoadFrom(Path.Combine(carpeta, ensamblado)).GetType(args[0], true));

			Application app = new Application();
			Document doc = app.NewProjectDocument(UnitSystem.Metric);
			Result resultado;
			try
			{
				if (instancia is IExternalApplication aplicacion)
					resultado = Arrancar(aplicacion);
				else
				{
					string mensaje = "";
					UIApplication uiapp = new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) };
					resultado = ((IExternalCommand)instancia).Execute(new ExternalCommandData(uiapp), ref mensaje, new ElementSet());
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error en " + args[0] + ": " + ex);
				return 1;
			}

			Console.WriteLine("Resultado: " + resultado);
			Console.WriteLine($"Ubicación: latitud {doc.SiteLocation.Latitude} rad, longitud {doc.SiteLocation.Longitude} rad");
			BasePoint punto = new FilteredElementCollector(doc).OfClass(typeof(BasePoint)).Cast<BasePoint>().First();
			Console.WriteLine($"Punto base del proyecto: E/O {punto.get_Parameter(BuiltInParameter.BASEPOINT_EASTWEST_PARAM).AsDouble()}, N/S {punto.get_Parameter(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM).AsDouble()}");
			ProjectPosition posicion = doc.ActiveProjectLocation.GetProjectPosition(XYZ.Zero);
			Console.WriteLine($"Posición compartida: E/O {posicion.EastWest}, N/S {posicion.NorthSouth}, elevación {posicion.Elevation}, ángulo {posicion.Angle}");
			Console.WriteLine("Unidad de longitud: " + doc.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId().TypeId);
			Console.WriteLine($"Líneas de modelo: {Contar<ModelCurve>(doc)}, ejemplares de familia: {Contar<FamilyInstance>(doc)}, planos de trabajo: {Contar<SketchPlane>(doc)}");
			return 0;
		}

		private static int Contar<T>(Document doc) => new FilteredElementCollector(doc).OfClass(typeof(T)).Count();

		// Aparte, porque la cinta usa imágenes WPF que Mono no carga
		private static Result Arrancar(IExternalApplication aplicacion)
		{
			UIControlledApplication uicapp = new UIControlledApplication();
			Result resultado = aplicacion.OnStartup(uicapp);
			foreach (var pestaña in uicapp.Pestañas)
				foreach (RibbonPanel panel in pestaña.Value)
					foreach (PushButton boton in panel.GetItems())
						Console.WriteLine($"Pestaña '{pestaña.Key}', panel '{panel.Name}': botón '{boton.ItemText.Replace('\n', ' ')}' -> {boton.ClassName} ({boton.ToolTip})");
			aplicacion.OnShutdown(uicapp);
			return resultado;
		}
	}
}
