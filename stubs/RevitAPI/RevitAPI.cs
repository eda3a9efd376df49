// Stand-in de RevitAPI.dll (Autodesk Revit 2023), que no se puede tener aquí: solo los miembros que llama el
// complemento, con su trabajo más simple, y lo que RevitHost y las pruebas leen para ver el resultado.
// El documento guarda sus elementos; un proyecto nuevo tiene ubicación, punto base del proyecto, ubicación de
// proyecto activa, unidades y una vista de planta sin plano de trabajo. Toda modificación pide una transacción.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.ApplicationServices
{
	public enum UnitSystem { Metric, Imperial }

	public class Application
	{
		// Tolerancia de Revit para curvas cortas, en pies
		public double ShortCurveTolerance => 0.00256;

		public DB.Document NewProjectDocument(UnitSystem unitSystem) =>
			new DB.Document(this, false, unitSystem == UnitSystem.Metric ? "millimeters" : "feetFractionalInches");

		public DB.Document NewFamilyDocument(string templateFileName)
		{
			if (!File.Exists(templateFileName))
				throw new Exceptions.ArgumentException("No se encontró la plantilla: " + templateFileName);
			return new DB.Document(this, true, "millimeters");
		}
	}
}

namespace Autodesk.Revit.DB
{
	public class Document
	{
		private readonly List<Element> elementos = new List<Element>();
		private int siguienteId = 1;
		private Units unidades = new Units();
		internal Transaction TransaccionActiva;

		internal Document(ApplicationServices.Application application, bool esFamilia, string unidadLongitud)
		{
			Application = application;
			Create = new Creation.Document(this);
			FamilyCreate = esFamilia ? new Creation.FamilyItemFactory(this) : null;
			unidades.SetFormatOptions(SpecTypeId.Length, new FormatOptions(new ForgeTypeId("autodesk.unit.unit:" + unidadLongitud + "-1.0.1")));
			if (esFamilia)
				return;
			SiteLocation = Registrar(new SiteLocation());
			Registrar(new BasePoint());
			ActiveProjectLocation = Registrar(new ProjectLocation());
			ActiveView = Registrar(new ViewPlan { Name = "Nivel 1", ViewType = ViewType.FloorPlan });
		}

		public ApplicationServices.Application Application { get; }
		public Creation.Document Create { get; }
		public Creation.FamilyItemFactory FamilyCreate { get; }
		public SiteLocation SiteLocation { get; }
		public ProjectLocation ActiveProjectLocation { get; }
		public View ActiveView { get; }
		internal IEnumerable<Element> Elementos => elementos;

		private T Registrar<T>(T elemento) where T : Element
		{
			elemento.Document = this;
			elemento.Id = new ElementId(siguienteId++);
			elementos.Add(elemento);
			return elemento;
		}

		internal T Agregar<T>(T elemento) where T : Element
		{
			Modificar();
			return Registrar(elemento);
		}

		/// <summary>
		/// Any change made outside a transaction throws InvalidOperationException here, while Revit
		/// throws its own ModificationOutsideTransactionException.
		/// </summary>
		internal void Modificar()
		{
			if (TransaccionActiva == null)
				throw new InvalidOperationException("El documento solo se puede modificar dentro de una transacción.");
		}

		internal void Deshacer(int cantidad) => elementos.RemoveRange(cantidad, elementos.Count - cantidad);

		public Units GetUnits() => new Units(unidades);

		public void SetUnits(Units units)
		{
			Modificar();
			unidades = new Units(units);
		}

		public void Regenerate() => Modificar();

		/// <summary>
		/// Only checks that the file exists, then adds a family named after the file with one type
		/// of the same name; Revit instead reads the file and loads the types defined in it.
		/// </summary>
		public bool LoadFamily(string filename, out Family family)
		{
			family = null;
			if (!File.Exists(filename))
				return false;
			family = Agregar(new Family { Name = Path.GetFileNameWithoutExtension(filename) });
			Agregar(new FamilySymbol { Name = family.Name, Family = family });
			return true;
		}

		public void SaveAs(string filepath) => SaveAs(filepath, new SaveAsOptions());

		// Guarda en el archivo el tipo de cada elemento del documento; como Revit, no sobrescribe si no se pide
		public void SaveAs(string filepath, SaveAsOptions options)
		{
			if (File.Exists(filepath) && !options.OverwriteExistingFile)
				throw new Exceptions.ArgumentException("El archivo ya existe: " + filepath);
			File.WriteAllLines(filepath, elementos.Select(e => e.GetType().Name));
		}

		/// <summary>
		/// saveModified is ignored and nothing is written, so the document is just emptied; Revit
		/// saves the changes first when saveModified is true.
		/// </summary>
		public bool Close(bool saveModified)
		{
			elementos.Clear();
			return true;
		}
	}

	public class SaveAsOptions
	{
		public bool OverwriteExistingFile { get; set; }
	}

	public class ElementId
	{
		public ElementId(int id) { IntegerValue = id; }

		public int IntegerValue { get; }

		public override string ToString() => IntegerValue.ToString();
	}

	public class Element
	{
		public Document Document { get; internal set; }
		public ElementId Id { get; internal set; }
		public string Name { get; set; }
	}

	public class ElementSet { }

	public class Transaction : IDisposable
	{
		private readonly Document documento;
		private FailureHandlingOptions opciones = new FailureHandlingOptions();
		private int elementosAlInicio;
		internal readonly List<FailureMessageAccessor> Fallos = new List<FailureMessageAccessor>();

		public Transaction(Document document, string name)
		{
			documento = document;
			Name = name;
		}

		public string Name { get; }

		/// <summary>
		/// Start and Commit return nothing here, while Revit's return a TransactionStatus, and
		/// Commit does not check that Start was called.
		/// </summary>
		public void Start()
		{
			if (documento.TransaccionActiva != null)
				throw new InvalidOperationException("Ya hay una transacción abierta: " + documento.TransaccionActiva.Name);
			documento.TransaccionActiva = this;
			elementosAlInicio = documento.Elementos.Count();
		}

		// Entrega los avisos al preprocesador; los que quedan se muestran como en Revit
		public void Commit()
		{
			opciones.Preprocesador?.PreprocessFailures(new FailuresAccessor(Fallos));
			foreach (FailureMessageAccessor fallo in Fallos)
				Console.WriteLine("Aviso de Revit: " + fallo.GetDescriptionText());
			Cerrar();
		}

		/// <summary>
		/// Rolling back only drops the elements added since Start. Parameter values, site location,
		/// project position and units that changed in the transaction stay changed, unlike Revit,
		/// which restores the whole document.
		/// </summary>
		public void RollBack()
		{
			documento.Deshacer(elementosAlInicio);
			Cerrar();
		}

		private void Cerrar()
		{
			Fallos.Clear();
			documento.TransaccionActiva = null;
		}

		public void Dispose()
		{
			if (documento.TransaccionActiva == this)
				RollBack();
		}

		public FailureHandlingOptions GetFailureHandlingOptions() => opciones;

		public void SetFailureHandlingOptions(FailureHandlingOptions options) => opciones = options;
	}

	public class FailureHandlingOptions
	{
		internal IFailuresPreprocessor Preprocesador;

		public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor failuresPreprocessor)
		{
			Preprocesador = failuresPreprocessor;
			return this;
		}
	}

	public interface IFailuresPreprocessor
	{
		FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
	}

	public enum FailureProcessingResult { Continue }

	public class FailuresAccessor
	{
		private readonly List<FailureMessageAccessor> fallos;

		internal FailuresAccessor(List<FailureMessageAccessor> fallos) { this.fallos = fallos; }

		public IList<FailureMessageAccessor> GetFailureMessages() => fallos.ToList();

		public void DeleteWarning(FailureMessageAccessor failure) => fallos.Remove(failure);
	}

	public class FailureMessageAccessor
	{
		private readonly string descripcion;

		internal FailureMessageAccessor(string descripcion) { this.descripcion = descripcion; }

		public string GetDescriptionText() => descripcion;
	}

	public class FilteredElementCollector : IEnumerable<Element>
	{
		private IEnumerable<Element> elementos;

		public FilteredElementCollector(Document document) { elementos = document.Elementos; }

		public FilteredElementCollector OfClass(Type type)
		{
			elementos = elementos.Where(type.IsInstanceOfType);
			return this;
		}

		/// <summary>
		/// Iterating with no filter applied works here and lists every element, while Revit throws
		/// in that case.
		/// </summary>
		public IEnumerator<Element> GetEnumerator() => elementos.ToList().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class XYZ
	{
		public XYZ(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public double X { get; }
		public double Y { get; }
		public double Z { get; }

		public static XYZ Zero => new XYZ(0, 0, 0);
		public static XYZ BasisZ => new XYZ(0, 0, 1);

		public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static XYZ operator *(double k, XYZ a) => new XYZ(k * a.X, k * a.Y, k * a.Z);

		public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;
		public double DistanceTo(XYZ source) => Math.Sqrt((this - source).DotProduct(this - source));
		public bool IsAlmostEqualTo(XYZ source) => DistanceTo(source) < 1e-9;
	}

	public class Plane
	{
		private Plane(XYZ normal, XYZ origin)
		{
			Normal = (1 / Math.Sqrt(normal.DotProduct(normal))) * normal;
			Origin = origin;
		}

		public XYZ Normal { get; }
		public XYZ Origin { get; }

		public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new Plane(normal, origin);
	}

	public class SketchPlane : Element
	{
		private Plane plano;

		public static SketchPlane Create(Document document, Plane plane) => document.Agregar(new SketchPlane { plano = plane });

		public Plane GetPlane() => plano;
	}

	public abstract class Curve
	{
		private readonly XYZ[] extremos;

		protected Curve(XYZ inicio, XYZ fin) { extremos = new[] { inicio, fin }; }

		public XYZ GetEndPoint(int index) => extremos[index];
	}

	public class Line : Curve
	{
		private Line(XYZ inicio, XYZ fin) : base(inicio, fin) { }

		/// <summary>
		/// No length check is made here; Revit throws when the two points are closer than
		/// ShortCurveTolerance.
		/// </summary>
		public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => new Line(endpoint1, endpoint2);
	}

	public class CurveArray : List<Curve>
	{
		public void Append(Curve curve) => Add(curve);
	}

	public class CurveArrArray : List<CurveArray>
	{
		public void Append(CurveArray curveArray) => Add(curveArray);
	}

	public class ModelCurve : Element { }

	public class Extrusion : Element { }

	public class Family : Element { }

	public class FamilySymbol : Element
	{
		public Family Family { get; internal set; }
		public bool IsActive { get; private set; }

		public void Activate()
		{
			Document.Modificar();
			IsActive = true;
		}
	}

	public class FamilyInstance : Element
	{
		public FamilySymbol Symbol { get; internal set; }
	}

	public enum ViewType { FloorPlan, ThreeD }

	public class View : Element
	{
		public ViewType ViewType { get; internal set; }
		public SketchPlane SketchPlane { get; set; }
		/// <summary>
		/// Every view, View3D included, reports a Z-up view direction and an origin at zero, while
		/// in Revit these follow the view.
		/// </summary>
		public XYZ ViewDirection { get; } = XYZ.BasisZ;
		public XYZ Origin { get; } = XYZ.Zero;
	}

	public class ViewPlan : View { }

	public class View3D : View { }

	public class SiteLocation : Element
	{
		// Ubicación por defecto del proyecto nuevo: Madrid, en radianes
		private double latitud = 40.4168 * Math.PI / 180;
		private double longitud = -3.7038 * Math.PI / 180;

		public double Latitude
		{
			get => latitud;
			set { Document.Modificar(); latitud = value; }
		}

		public double Longitude
		{
			get => longitud;
			set { Document.Modificar(); longitud = value; }
		}
	}

	public enum BuiltInParameter { BASEPOINT_EASTWEST_PARAM, BASEPOINT_NORTHSOUTH_PARAM, BASEPOINT_ANGLETON_PARAM }

	public class BasePoint : Element
	{
		private readonly Dictionary<BuiltInParameter, Parameter> parametros = new Dictionary<BuiltInParameter, Parameter>();

		internal BasePoint()
		{
			foreach (BuiltInParameter id in Enum.GetValues(typeof(BuiltInParameter)))
				parametros[id] = new Parameter(this);
		}

		public Parameter get_Parameter(BuiltInParameter parameterId) => parametros[parameterId];
	}

	public class Parameter
	{
		private readonly Element elemento;
		private double valor;

		internal Parameter(Element elemento) { this.elemento = elemento; }

		public bool Set(double value)
		{
			elemento.Document.Modificar();
			valor = value;
			return true;
		}

		public double AsDouble() => valor;
	}

	public class ProjectLocation : Element
	{
		private ProjectPosition posicion = new ProjectPosition(0, 0, 0, 0);

		/// <summary>
		/// The point is ignored, so every point gets the same stored position, while Revit computes
		/// the position at the given point.
		/// </summary>
		public ProjectPosition GetProjectPosition(XYZ point) => posicion;

		public void SetProjectPosition(XYZ point, ProjectPosition position)
		{
			Document.Modificar();
			posicion = position;
		}
	}

	public class ProjectPosition
	{
		public ProjectPosition(double eastWest, double northSouth, double elevation, double angle)
		{
			EastWest = eastWest;
			NorthSouth = northSouth;
			Elevation = elevation;
			Angle = angle;
		}

		public double EastWest { get; }
		public double NorthSouth { get; }
		public double Elevation { get; }
		public double Angle { get; }
	}

	public class ForgeTypeId
	{
		public ForgeTypeId(string typeId) { TypeId = typeId; }

		public string TypeId { get; }
	}

	public static class UnitTypeId
	{
		public static ForgeTypeId Meters => new ForgeTypeId("autodesk.unit.unit:meters-1.0.1");
		public static ForgeTypeId Feet => new ForgeTypeId("autodesk.unit.unit:feet-1.0.1");
	}

	public static class SpecTypeId
	{
		public static ForgeTypeId Length => new ForgeTypeId("autodesk.spec.aec:length-2.0.0");
	}

	public class FormatOptions
	{
		private readonly ForgeTypeId unidad;

		public FormatOptions(ForgeTypeId unitTypeId) { unidad = unitTypeId; }

		public ForgeTypeId GetUnitTypeId() => unidad;
	}

	public class Units
	{
		private readonly Dictionary<string, FormatOptions> formatos;

		internal Units(Units copia = null)
		{
			formatos = new Dictionary<string, FormatOptions>(copia?.formatos ?? new Dictionary<string, FormatOptions>());
		}

		public void SetFormatOptions(ForgeTypeId specTypeId, FormatOptions formatOptions) => formatos[specTypeId.TypeId] = formatOptions;

		public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) => formatos[specTypeId.TypeId];
	}
}

namespace Autodesk.Revit.DB.Structure
{
	public enum StructuralType { NonStructural }
}

namespace Autodesk.Revit.Creation
{
	public class Document
	{
		protected readonly DB.Document documento;

		internal Document(DB.Document documento) { this.documento = documento; }

		// Revit avisa de las líneas que se desvían de un eje menos de 0,2 grados
		public DB.ModelCurve NewModelCurve(DB.Curve curve, DB.SketchPlane sketchPlane)
		{
			// Neither the curve nor the sketch plane is stored, and nothing checks that the curve
			// lies in the plane, which Revit does, throwing when it does not.
			DB.ModelCurve linea = documento.Agregar(new DB.ModelCurve());
			DB.XYZ d = curve.GetEndPoint(1) - curve.GetEndPoint(0);
			double angulo = Math.Atan2(Math.Abs(d.Y), Math.Abs(d.X));
			double desvio = Math.Min(angulo, Math.PI / 2 - angulo);
			if (desvio > 0 && desvio < 0.2 * Math.PI / 180)
				documento.TransaccionActiva.Fallos.Add(new DB.FailureMessageAccessor("La línea está ligeramente fuera del eje y puede causar imprecisiones."));
			return linea;
		}

		public DB.FamilyInstance NewFamilyInstance(DB.XYZ location, DB.FamilySymbol symbol, DB.Structure.StructuralType structuralType)
		{
			if (!symbol.IsActive)
				throw new Exceptions.ArgumentException("El tipo de familia no está activo.");
			return documento.Agregar(new DB.FamilyInstance { Symbol = symbol });
		}
	}

	public class FamilyItemFactory : Document
	{
		internal FamilyItemFactory(DB.Document documento) : base(documento) { }

		/// <summary>
		/// The profile, plane, solidity and end are ignored, so an empty element is added where
		/// Revit builds the extrusion from them.
		/// </summary>
		public DB.Extrusion NewExtrusion(bool isSolid, DB.CurveArrArray profile, DB.SketchPlane sketchPlane, double end) =>
			documento.Agregar(new DB.Extrusion());
	}
}
