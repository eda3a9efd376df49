// Stand-in de RevitAPIUI.dll (Autodesk Revit 2023), que no se puede tener aquí: solo los miembros que llama el
// complemento, con su trabajo más simple, y lo que RevitHost lee para mostrar la cinta creada.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Media;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
	public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

	public interface IExternalApplication
	{
		Result OnStartup(UIControlledApplication application);
		Result OnShutdown(UIControlledApplication application);
	}

	public interface IExternalCommand
	{
		Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
	}

	public class UIControlledApplication
	{
		// Pestañas de la cinta con sus paneles
		public Dictionary<string, List<RibbonPanel>> Pestañas { get; } = new Dictionary<string, List<RibbonPanel>>();

		public void CreateRibbonTab(string tabName)
		{
			if (Pestañas.ContainsKey(tabName))
				throw new Exceptions.ArgumentException("La pestaña ya existe: " + tabName);
			Pestañas[tabName] = new List<RibbonPanel>();
		}

		public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
		{
			RibbonPanel panel = new RibbonPanel(panelName);
			// An unknown tab gives KeyNotFoundException here and a repeated panel name is
			// accepted, while Revit throws its ArgumentException for both.
			Pestañas[tabName].Add(panel);
			return panel;
		}
	}

	public class RibbonPanel
	{
		private readonly List<RibbonItem> items = new List<RibbonItem>();

		internal RibbonPanel(string name) { Name = name; }

		public string Name { get; }

		public RibbonItem AddItem(PushButtonData itemData)
		{
			PushButton boton = new PushButton(itemData);
			// A repeated button name is added without a check, while Revit throws
			// ArgumentException.
			items.Add(boton);
			return boton;
		}

		public IList<RibbonItem> GetItems() => items;
	}

	public class PushButtonData
	{
		public PushButtonData(string name, string text, string assemblyName, string className)
		{
			Name = name;
			Text = text;
			AssemblyName = assemblyName;
			ClassName = className;
		}

		public string Name { get; }
		public string Text { get; }
		public string AssemblyName { get; }
		public string ClassName { get; }
	}

	public class RibbonItem
	{
		public string Name { get; protected set; }
		public string ItemText { get; protected set; }
		public string ToolTip { get; set; }
	}

	public class PushButton : RibbonItem
	{
		internal PushButton(PushButtonData datos)
		{
			Name = datos.Name;
			ItemText = datos.Text;
			AssemblyName = datos.AssemblyName;
			ClassName = datos.ClassName;
		}

		public string AssemblyName { get; }
		public string ClassName { get; }
		public ImageSource Image { get; set; }
		public ImageSource LargeImage { get; set; }
	}

	public class UIApplication
	{
		public UIApplication(ApplicationServices.Application application) { Application = application; }

		public ApplicationServices.Application Application { get; }
		public UIDocument ActiveUIDocument { get; set; }
	}

	public class UIDocument
	{
		public UIDocument(Document document) { Document = document; }

		public Document Document { get; }
	}

	public class ExternalCommandData
	{
		public ExternalCommandData(UIApplication application) { Application = application; }

		public UIApplication Application { get; }
	}

	public static class TaskDialog
	{
		/// <summary>
		/// Uses a WinForms message box and returns nothing, while Revit shows its own task dialog
		/// and returns a TaskDialogResult.
		/// </summary>
		public static void Show(string title, string mainInstruction) => MessageBox.Show(mainInstruction, title);
	}
}

namespace Autodesk.Revit.Attributes
{
	public enum TransactionMode { Manual }

	[AttributeUsage(AttributeTargets.Class)]
	public class TransactionAttribute : Attribute
	{
		public TransactionAttribute(TransactionMode mode) { Mode = mode; }

		public TransactionMode Mode { get; }
	}
}

namespace Autodesk.Revit.Exceptions
{
	public class ArgumentException : System.ArgumentException
	{
		public ArgumentException(string message) : base(message) { }
	}
}
