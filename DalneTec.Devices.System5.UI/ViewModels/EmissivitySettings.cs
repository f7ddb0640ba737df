/*
 * Keeps the lists of emissivities, categories and materials and converts them to and from a
 * versioned XML form. FromString turns text into an XElement and hands it to FromXml. FromXml
 * reads categories and materials before emissivities, because each Emissivity is built from those
 * two lists. AsXml and AsString write the same three sections under a Version element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DalneTec.Common;

namespace DalneTec.Devices.System5.UI.ViewModels
{
    public class EmissivitySettings
    {
        /// <summary>
        /// AsXml writes this into every document and FromXml compares against it; a document whose
        /// Version text differs, or that has no Version element, is not loaded.
        /// </summary>
        private const string SettingsVersion = "1.0";

        private List<Emissivity> _emissivities;
        private List<Category> _categories;
        private List<Material> _materials;

        public EmissivitySettings() : this(new List<Emissivity>(), new List<Category>(), new List<Material>()) {}

        /// <summary>
        /// The lists are stored, not copied, so the Add and Remove methods below change the very
        /// lists the caller passed in.
        /// </summary>
        public EmissivitySettings(List<Emissivity> emissivities, List<Category> categories, List<Material> materials)
        {
            _emissivities = emissivities;
            _categories = categories;
            _materials = materials;
        }

        public IEnumerable<Emissivity> Emissivities => _emissivities;
        public IEnumerable<Category> Categories => _categories;
        public IEnumerable<Material> Materials => _materials;

        public void AddEmissivity(Emissivity emissivity)
        {
            _emissivities.Add(emissivity);
        }

        public void RemoveEmissivity(Emissivity emissivity)
        {
            _emissivities.Remove(emissivity);
        }

        public void AddMaterial(Material material)
        {
            _materials.Add(material);
        }

        public void RemoveMaterial(Material material)
        {
            _materials.Remove(material);
        }

        public static EmissivitySettings FromString(string settings)
        {
            // Null, empty or whitespace-only text gives an empty settings object rather than a
            // parse error; any other malformed text makes XElement.Parse throw.
            if (string.IsNullOrWhiteSpace(settings))
                return new EmissivitySettings();

            var xDoc = XElement.Parse(settings);
            return FromXml(xDoc);
        }

        public static EmissivitySettings FromXml(XElement xEmissivitySettings)
        {
            // Casting a missing element to string yields null, which never equals SettingsVersion,
            // so such a document takes this branch and the caller gets null.
            if ((string) xEmissivitySettings.Element("Version") != SettingsVersion)
            {
                ErrorLogService.Warn(typeof(EmissivitySettings),
                    "Unsupported or unrecognised settings version, using defaults", "FromXml");
                return null;
            }

            var categories = xEmissivitySettings.Element("Categories").Elements().Select(x => Category.FromXml(x)).ToList();
            var materials = xEmissivitySettings.Element("Materials").Elements().Select(x => Material.FromXml(x)).ToList();

            // Sections are looked up by name, so their order in the XML does not matter when
            // reading, although AsXml writes Emissivities first.
            var emissivities = xEmissivitySettings.Element("Emissivities").Elements()
                .Select(x => Emissivity.FromXml(x, materials, categories)).ToList();

            return new EmissivitySettings(emissivities, categories, materials);
        }

        public string AsString()
        {
            // DisableFormatting keeps the output on one line without indentation.
            return AsXml().ToString(SaveOptions.DisableFormatting);
        }

        public XElement AsXml()
        {
            return new XElement("EmissivitySettings",
                new XElement("Version", SettingsVersion),
                new XElement("Emissivities",
                    from emissivity in _emissivities
                    select emissivity.AsXml()),
                new XElement("Categories",
                    from category in _categories
                    select category.AsXml()),
                new XElement("Materials",
                    from material in _materials
                    select material.AsXml())
            );
        }
    }
}
