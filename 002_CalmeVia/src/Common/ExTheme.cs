using System;
using System.Windows;
using System.Windows.Media;

namespace CalmeVia.Common
{
	/// <summary>
	/// One of CalmeVia's colour themes - a named set of the palette colours the interface leans on.
	/// Driven from the registry in <see cref="Theme"/>.
	///
	/// The palette dictionaries are named after <see cref="Id"/>, which is how they are looked up.
	/// </summary>
	public class ExTheme
	{
		private ResourceDictionary _palette;

		public ExTheme(string id, string name, string description)
		{
			Id = id;
			Name = name;
			Description = description;
		}

		/// <summary>The dictionary's name minus its extension, which is how it is looked up and stored.</summary>
		public string Id { get; }

		/// <summary>What is shown to the cashier.</summary>
		public string Name { get; }
		/// <summary>
		/// Description has no other use in this class.
		/// </summary>
		public string Description { get; }

		/// <summary>
		/// Where the palette lives in the application's assembly.
		/// </summary>
		public Uri PaletteUri => new Uri("pack://application:,,,/CalmeVia;component/Themes/Palettes/" + Id + ".xaml", UriKind.Absolute);

		/// <summary>The palette itself, for reading colours and metadata off rather than for applying.</summary>
		///
		/// <remarks>
		/// Read once and kept, so every read returns the same brushes.
		/// </remarks>
		public ResourceDictionary Palette
		{
			// Lazy and not thread-safe; reached from the UI thread this loads once.
			get { return _palette ?? (_palette = new ResourceDictionary { Source = PaletteUri }); }
		}

		/// <summary>Whether the palette is light rather than dark.</summary>
		///
		/// <remarks>
		/// Asked of the palette rather than hard-coded, so a theme added later says for itself which it is;
		/// one without that entry counts as dark.
		/// </remarks>
		public bool IsLight => Palette["CalmeVia.Theme.IsLight"] is bool light && light;

		/// <summary>A named colour from this theme's palette, or transparent if it has none by that name.</summary>
		public Color Color(string name)
		{
			// Only a Color entry counts; a brush stored under the same name gives Transparent.
			return Palette["CalmeVia.Color." + name] is Color c ? c : System.Windows.Media.Colors.Transparent;
		}
	}
}
