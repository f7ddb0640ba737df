/*
 * Loads, filters, edits and saves a user-editable emissivity table of categories, materials and
 * emissivity entries. EmissivityManager gets SettingsBase from the service locator and parses its
 * stored emissivity string, falling back to a bundled default when that string is null or empty.
 * The selection and sort properties feed FilteredMaterials and FilteredEmissivities; these are
 * recomputed on every read and announced as changed whenever an input changes. Adding, deleting
 * and importing change the parsed settings, write them back to SettingsBase as a string and
 * announce every list as changed. Exporting writes the current settings as an XML file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.System5.UI.Resources;
using CommonServiceLocator;
using Prism.Mvvm;

namespace DalneTec.Devices.System5.UI.ViewModels
{
    public class Category
    {
        public Category() : this(0, "", new List<Material>())
        {
        }

        public Category(int id, string displayName, List<Material> materials)
        {
            Id = id;
            DisplayName = displayName;
            Materials = materials;
        }

        public int Id { get; private set; }
        public string DisplayName { get; private set; }
        public List<Material> Materials { get; private set; }

        /// <summary>
        /// Expects an Id attribute, which throws if missing because of the int cast, and a
        /// Materials child element whose child elements are each parsed as a material.
        /// </summary>
        internal static Category FromXml(XElement xCategory)
        {
            return new Category
            {
                Id = (int)xCategory.Attribute("Id"),
                DisplayName = (string)xCategory.Attribute("Name"),
                Materials = xCategory.Element("Materials").Elements().Select(x => Material.FromXml(x)).ToList()
            };
        }

        /// <summary>
        /// Writes the same attribute and element names that FromXml reads, so a category survives a
        /// round trip.
        /// </summary>
        internal XElement AsXml()
        {
            return new XElement("Category",
                new XAttribute("Id", Id),
                new XAttribute("Name", DisplayName),
                new XElement("Materials",
                    from m in Materials
                    select m.AsXml()));
        }
    }

    public class Emissivity
    {
        public Emissivity() : this("", 0, 0, 0, null, null)
        {
        }

        public Emissivity(string displayName, double emissivity1, double emissivity2, double emissivity3, Material material, Category category)
        {
            DisplayName = displayName;
            Emissivity1 = emissivity1;
            Emissivity2 = emissivity2;
            Emissivity3 = emissivity3;
            Material = material;
            Category = category;
        }

        public string DisplayName { get; set; }
        public double Emissivity1 { get; set; }
        public double Emissivity2 { get; set; }
        public double Emissivity3 { get; set; }
        public Material Material { get; set; }
        public Category Category { get; set; }

        /// <summary>
        /// Missing E1, E2 or E3 elements become 0. A missing Category attribute defaults to 4, the
        /// id AddNewEmissivity also uses for its custom category. Ids that match nothing in the
        /// given lists leave Material or Category null.
        /// </summary>
        internal static Emissivity FromXml(XElement xEmissivity, List<Material> materials, List<Category> categories)
        {
            var em = new Emissivity()
            {
                DisplayName = (string)xEmissivity.Element("Name"),
                Emissivity1 = (double?)xEmissivity.Element("E1") ?? 0,
                Emissivity2 = (double?)xEmissivity.Element("E2") ?? 0,
                Emissivity3 = (double?)xEmissivity.Element("E3") ?? 0,
            };

            var materialId = (string)xEmissivity.Element("Material").Attribute("Id");
            var categoryId = (int?)xEmissivity.Element("Material").Attribute("Category") ?? 4;

            em.Material = materials.FirstOrDefault(x => x.Id == materialId);
            em.Category = categories.FirstOrDefault(x => x.Id == categoryId);

            return em;
        }

        /// <summary>
        /// Dereferences Material and Category, so both must be set before serializing.
        /// </summary>
        internal System.Xml.Linq.XElement AsXml()
        {
            return new XElement("Emissivity",
                new XElement("Name", DisplayName),
                new XElement("E1", Emissivity1),
                new XElement("E2", Emissivity2),
                new XElement("E3", Emissivity3),
                new XElement("Material",
                    new XAttribute("Id", Material.Id),
                    new XAttribute("Category", Category.Id)));
        }
    }

    public class EmissivityManager : BindableBase
    {

        /// <summary>
        /// The settings store holding the serialized table; every edit writes the whole table back
        /// here.
        /// </summary>
        private SettingsBase _settings;
        /// <summary>
        /// Parsed working copy of the table that all lists and edits operate on.
        /// </summary>
        private EmissivitySettings _settingEms;

        public EmissivityManager()
        {
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();

            if (String.IsNullOrEmpty(_settings.EmissivitySettings))
                _settingEms = EmissivitySettings.FromString(EmissivityResources.EmissivityDefault);
            else
                _settingEms = EmissivitySettings.FromString(_settings.EmissivitySettings);
        }

        /// <summary>
        /// Yields lazily from the live list, so each enumeration sees the current entries.
        /// </summary>
        public IEnumerable<Emissivity> Emissivities
        {
            get
            {
                foreach (var x in _settingEms.Emissivities)
                {
                    yield return x;
                }
            }
        }

        public IEnumerable<Material> Materials
        {
            get
            {
                foreach (var x in _settingEms.Materials)
                {
                    yield return x;
                }
            }
        }

        /// <summary>
        /// Returns the underlying collection itself rather than an iterator.
        /// </summary>
        public IEnumerable<Category> Categories
        {
            get
            {
                return _settingEms.Categories;
            }
        }

        private Category _selectedCategory;
        public Category SelectedCategory
        {
            get
            {
                return _selectedCategory;
            }
            // Changing the category affects both filtered lists, so both are announced.
            set
            {
                _selectedCategory = value;
                RaisePropertyChanged(nameof(SelectedCategory));
                RaisePropertyChanged(nameof(FilteredMaterials));
                RaisePropertyChanged(nameof(FilteredEmissivities));
            }
        }

        private Material _selectedMaterial;
        public Material SelectedMaterial
        {
            get
            {
                return _selectedMaterial;
            }
            set
            {
                _selectedMaterial = value;
                RaisePropertyChanged(nameof(SelectedMaterial));
                RaisePropertyChanged(nameof(FilteredEmissivities));
            }
        }

        private EmissivityEntriesSortEnum _sortBy;
        public EmissivityEntriesSortEnum SortBy
        {
            get
            {
                return _sortBy;
            }
            set
            {
                _sortBy = value;
                RaisePropertyChanged(nameof(SortBy));
                RaisePropertyChanged(nameof(FilteredEmissivities));
            }
        }

        /// <summary>
        /// With no category selected, all materials are shown. Otherwise the category's own
        /// material list is used, which is separate from the settings-wide list.
        /// </summary>
        public IEnumerable<Material> FilteredMaterials
        {
            get
            {
                if (SelectedCategory == null)
                    return Materials;

                return SelectedCategory.Materials;
            }
        }

        /// <summary>
        /// Sorts first and then filters by whichever selections are set. For example, with category
        /// 4 selected and no material, only entries whose category id is 4 are yielded. A sort
        /// value not named below keeps stored order.
        /// </summary>
        public IEnumerable<Emissivity> FilteredEmissivities
        {
            get
            {
                var emissivities = Emissivities;

                switch (SortBy)
                {
                    case EmissivityEntriesSortEnum.MaterialAscending:
                        emissivities = Emissivities.OrderBy(x => x.DisplayName);
                        break;
                    case EmissivityEntriesSortEnum.MaterialDescending:
                        emissivities = Emissivities.OrderByDescending(x => x.DisplayName);
                        break;
                    case EmissivityEntriesSortEnum.EmissivityAscending:
                        emissivities = Emissivities.OrderBy(x => x.Emissivity1);
                        break;
                    case EmissivityEntriesSortEnum.EmissivityDescending:
                        emissivities = Emissivities.OrderByDescending(x => x.Emissivity1);
                        break;
                }


                foreach (var emissiv in emissivities)
                {
                    if (SelectedCategory == null && SelectedMaterial == null)
                        yield return emissiv;
                    else if (SelectedCategory != null && SelectedMaterial == null && emissiv.Category.Id == SelectedCategory.Id)
                        yield return emissiv;
                    else if (SelectedMaterial != null && SelectedCategory == null && emissiv.Material.Id == SelectedMaterial.Id)
                        yield return emissiv;
                    else if (SelectedCategory != null && SelectedMaterial != null && emissiv.Category.Id == SelectedCategory.Id && emissiv.Material.Id == SelectedMaterial.Id)
                        yield return emissiv;
                }
            }
        }



        /// <summary>
        /// Reuses a material with the same display name or creates one with the next C id. The
        /// entry is always filed under category 4, and materialType becomes the entry's display
        /// name.
        /// </summary>
        internal void AddNewEmissivity(string materialType, double e1, double e2, string materialName)
        {
            var mat = Materials.FirstOrDefault(x => x.DisplayName == materialName);
            if (mat == null)
            {
                mat = new Material(GetNextMaterialId(_settingEms.Materials), materialName);
                _settingEms.AddMaterial(mat);
            }

            // When category 4 is absent, a new category is created for the entry but not added to
            // the settings' category list.
            var cat = _settingEms.Categories.FirstOrDefault(x => x.Id == 4);
            if (cat == null)
            {
                ErrorLogService.Warn(GetType(), "Missing custom category in default emissivity settings", nameof(AddNewEmissivity));
                cat = new Category(4, System5Resources.CustomCategory, new List<Material>());
            }

            var em = new Emissivity(materialType, e1, e2, e2, mat, cat);
            _settingEms.AddEmissivity(em);

            // The serialized table is written back to SettingsBase only after the in-memory edit
            // succeeds.
            _settings.EmissivitySettings = _settingEms.AsString();
            RaiseAllPropertiesChanged();
        }

        internal void DeleteEmissivity(Emissivity emissivity)
        {
            // Captured before removal so the material can still be checked for other entries
            // afterwards.
            var curMat = emissivity.Material;

            _settingEms.RemoveEmissivity(emissivity);

            //Check if we need to remove the material as well, if not entries remain.
            if (!_settingEms.Emissivities.Any(x => x.Material.Id == curMat.Id))
                _settingEms.RemoveMaterial(curMat);

            _settings.EmissivitySettings = _settingEms.AsString();
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// The highest number in the first run of digits of the ids is incremented with a C
        /// prefix. For example, C7 gives C8, and the ids C9 and C10 give C11.
        /// </summary>
        private string GetNextMaterialId(IEnumerable<Material> materials)
        {
            // An empty list, or ids with no digits, fall back to -1 and give C0.
            return "C" + (materials.Select(IdNumber).DefaultIfEmpty(-1).Max() + 1);
        }

        /// <summary>
        /// Returns -1 when the id has no digits or the digit run is too large for an int, so such
        /// ids never raise the next number.
        /// </summary>
        private static int IdNumber(Material material)
        {
            int n;
            return int.TryParse(Regex.Match(material.Id, @"\d+").Value, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out n) ? n : -1;
        }

        /// <summary>
        /// Merges an exported XML file into the current table. materialMap redirects imported
        /// material ids to local materials whenever a name or id clashes.
        /// </summary>
        internal void ImportEntries(string path)
        {
            var importSettings = EmissivitySettings.FromXml(XDocument.Load(path).Root);
            Dictionary<string, Material> materialMap = new Dictionary<string, Material>();
            foreach (var mat in importSettings.Materials)
            {
                var newMat = new Material(mat.Id, mat.DisplayName);
                // An imported material whose name already exists is not added; its entries are
                // mapped to the existing material with that name.
                var existingMat = Materials.FirstOrDefault(x => x.DisplayName == mat.DisplayName);
                if (existingMat != null)
                {
                    // A matching name with the same id needs no mapping.
                    if (existingMat.Id != mat.Id)
                        materialMap[mat.Id] = existingMat;
                }
                else
                {
                    // For a new name whose id is already taken locally, a fresh C id is assigned.
                    // Because it is computed from materials that already include earlier imports,
                    // two clashes in one import get successive numbers.
                    if (Materials.Any(x => x.Id == mat.Id))
                    {
                        newMat = new Material(GetNextMaterialId(_settingEms.Materials), mat.DisplayName);
                        materialMap.Add(mat.Id, newMat);
                    }
                    _settingEms.AddMaterial(newMat);

                }

            }
            // An imported entry counts as a duplicate when material id, display name and category
            // id all match; its three values then overwrite the existing entry's values, and
            // otherwise the entry is added.
            foreach (var importEm in importSettings.Emissivities)
            {
                if (materialMap.ContainsKey(importEm.Material.Id))
                    importEm.Material = materialMap[importEm.Material.Id];

                var match = _settingEms.Emissivities.FirstOrDefault(x => x.Material.Id == importEm.Material.Id && x.DisplayName == importEm.DisplayName && x.Category.Id == importEm.Category.Id);
                if (match != null)
                {
                    match.Emissivity1 = importEm.Emissivity1;
                    match.Emissivity2 = importEm.Emissivity2;
                    match.Emissivity3 = importEm.Emissivity3;
                }
                else
                    _settingEms.AddEmissivity(importEm);
            }

            _settings.EmissivitySettings = _settingEms.AsString();
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Saves the whole working table, including defaults, not just user-added entries.
        /// </summary>
        internal void ExportEntries(string path)
        {
            var settingsExport = new XDocument(_settingEms.AsXml());
            settingsExport.Save(path);
        }

        /// <summary>
        /// Announces every list, since an add, delete or import can change any of them.
        /// </summary>
        private void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(nameof(Categories));
            RaisePropertyChanged(nameof(Materials));
            RaisePropertyChanged(nameof(Emissivities));
            RaisePropertyChanged(nameof(FilteredEmissivities));
            RaisePropertyChanged(nameof(FilteredMaterials));

        }
    }
}
