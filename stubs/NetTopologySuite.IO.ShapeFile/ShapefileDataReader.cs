// Stand-in de NetTopologySuite.IO.ShapeFile (ese paquete no se sirve aquí): solo ShapefileDataReader con lo que
// usa CommandSHP, que pasa la lectura al paquete NetTopologySuite.IO.Esri.Shapefile.
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri.Shapefiles.Readers;

namespace NetTopologySuite.IO
{
	public class ShapefileDataReader
	{
		private readonly ShapefileReader lector;

		public ShapefileDataReader(string path, GeometryFactory factory)
		{
			lector = Esri.Shapefile.OpenRead(path, new ShapefileReaderOptions { Factory = factory });
		}

		public int RecordCount => lector.RecordCount;

		public bool Read() => lector.Read();

		// El lector Esri da MultiLineString / MultiPolygon aunque tengan una sola parte: se entrega esa parte
		public Geometry Geometry =>
			(lector.Geometry is MultiLineString || lector.Geometry is MultiPolygon) && lector.Geometry.NumGeometries == 1
				? lector.Geometry.GetGeometryN(0)
				: lector.Geometry;
	}
}
