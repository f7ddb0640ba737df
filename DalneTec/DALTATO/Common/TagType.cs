/*
 * A tag record that EntityBase turns into XML and back, holding identity, a value range, and state
 * and access metadata. Each setter raises PropertyChanged when it stores a value. XmlSerializer
 * writes the public read/write properties that lack XmlIgnore. TagName, TagNameAlias,
 * ObserverClients, OwnerClientID, IsSelect and IsEnable hold runtime-only data that a
 * Serialize/Deserialize round trip drops. Deserialize builds the object through the parameterless
 * constructor and the public setters, so ObserverClients stays null after loading. The full
 * constructor writes the backing fields directly and raises no events.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DalneTec.DALTATO.Common
{
  public class TagType : EntityBase<TagType>
  {
    #region Serialization Supported Properties

    private string idField;
    /// <summary>
    /// The null branch is needed because calling Equals on a null field would throw; while the
    /// field is null, any assignment, even of null, stores the value and raises Id.
    /// </summary>
    public string Id
    {
      get { return idField; }
      set
      {
        if (idField == null)
        {
          // Example: a new TagType whose Id is null, assigned "T1", stores it and raises "Id".
          idField = value;
          OnPropertyChanged("Id");
        }
        else if (!idField.Equals(value))
        {
          // Equals(value) is false when value is null, so clearing a set Id raises a change, while
          // assigning "A" over "A" raises nothing.
          idField = value;
          OnPropertyChanged("Id");
        }
      }
    }

    /// <summary>
    /// Description, DataType, Value, MinValue and MaxValue follow the same null-then-Equals pattern
    /// as Id.
    /// </summary>
    private string descriptionField;
    public string Description
    {
      get { return descriptionField; }
      set
      {
        if (descriptionField == null)
        {
          descriptionField = value;
          OnPropertyChanged("Description");
        }
        else if (!descriptionField.Equals(value))
        {
          descriptionField = value;
          OnPropertyChanged("Description");
        }
      }
    }

    private string dataTypeField;
    public string DataType
    {
      get { return dataTypeField; }
      set
      {
        if (dataTypeField == null)
        {
          dataTypeField = value;
          OnPropertyChanged("DataType");
        }
        else if (!dataTypeField.Equals(value))
        {
          dataTypeField = value;
          OnPropertyChanged("DataType");
        }
      }
    }

    /// <summary>
    /// Value, MinValue and MaxValue are kept as strings; nothing here parses them or checks Value
    /// against the range.
    /// </summary>
    private string valueField;
    public string Value
    {
      get { return valueField; }
      set
      {
        if (valueField == null)
        {
          valueField = value;
          OnPropertyChanged("Value");
        }
        else if (!valueField.Equals(value))
        {
          valueField = value;
          OnPropertyChanged("Value");
        }
      }
    }

    private string minValueField;
    public string MinValue
    {
      get { return minValueField; }
      set
      {
        if (minValueField == null)
        {
          minValueField = value;
          OnPropertyChanged("MinValue");
        }
        else if (!minValueField.Equals(value))
        {
          minValueField = value;
          OnPropertyChanged("MinValue");
        }
      }
    }

    private string maxValueField;
    public string MaxValue
    {
      get { return maxValueField; }
      set
      {
        if (maxValueField == null)
        {
          maxValueField = value;
          OnPropertyChanged("MaxValue");
        }
        else if (!maxValueField.Equals(value))
        {
          maxValueField = value;
          OnPropertyChanged("MaxValue");
        }
      }
    }

    private TagStateType stateField;
    public TagStateType State
    {
      get { return stateField; }
      set
      {
        // Only a value that Equals reports as different is stored and announced; Mode,
        // AccessLevel, UserLevel, Status, LastAccessTime, LastAccessType, OdiVisible and
        // LoggingVisible use the same pattern.
        if (!stateField.Equals(value))
        {
          stateField = value;
          OnPropertyChanged("State");
        }
      }
    }

    private TagModeType modeField;
    public TagModeType Mode
    {
      get { return modeField; }
      set
      {
        if (!modeField.Equals(value))
        {
          modeField = value;
          OnPropertyChanged("Mode");
        }
      }
    }

    private TagAccessType accessLevelField;
    public TagAccessType AccessLevel
    {
      get { return accessLevelField; }
      set
      {
        if (!accessLevelField.Equals(value))
        {
          accessLevelField = value;
          OnPropertyChanged("AccessLevel");
        }
      }
    }

    private TagUserLevelType userLevelField;
    public TagUserLevelType UserLevel
    {
      get { return userLevelField; }
      set
      {
        if (!userLevelField.Equals(value))
        {
          userLevelField = value;
          OnPropertyChanged("UserLevel");
        }
      }
    }

    private TagStatusType statusField;
    public TagStatusType Status
    {
      get { return statusField; }
      set
      {
        if (!statusField.Equals(value))
        {
          statusField = value;
          OnPropertyChanged("Status");
        }
      }
    }

    /// <summary>
    /// The full constructor does not set this field, so it stays 0 until it is assigned or loaded
    /// from XML.
    /// </summary>
    private long lastAccessTimeField;
    public long LastAccessTime
    {
      get { return lastAccessTimeField; }
      set
      {
        if (!lastAccessTimeField.Equals(value))
        {
          lastAccessTimeField = value;
          OnPropertyChanged("LastAccessTime");
        }
      }
    }

    private TagAccessType lastAccessTypeField;
    public TagAccessType LastAccessType
    {
      get { return lastAccessTypeField; }
      set
      {
        if (!lastAccessTypeField.Equals(value))
        {
          lastAccessTypeField = value;
          OnPropertyChanged("LastAccessType");
        }
      }
    }

    private bool odiVisibleField;
    public bool OdiVisible
    {
      get { return odiVisibleField; }
      set
      {
        if (!odiVisibleField.Equals(value))
        {
          odiVisibleField = value;
          OnPropertyChanged("OdiVisible");
        }
      }
    }

    /// <summary>
    /// Like LastAccessTime and LastAccessType, LoggingVisible has no constructor parameter and
    /// keeps its default of false until it is set.
    /// </summary>
    private bool loggingVisibleField;
    public bool LoggingVisible
    {
      get { return loggingVisibleField; }
      set
      {
        if (!loggingVisibleField.Equals(value))
        {
          loggingVisibleField = value;
          OnPropertyChanged("LoggingVisible");
        }
      }
    }

    #endregion

    #region Serialization Ignorable Properties
    /// <summary>
    /// XmlIgnore keeps these out of the XML; TagName, TagNameAlias, IsSelect and IsEnable raise
    /// PropertyChanged on every assignment, even when the value is unchanged.
    /// </summary>
    [XmlIgnore]
    public string TagName
    {
      get { return _tagName; }
      set
      {
        _tagName = value;
        OnPropertyChanged("TagName");
      }
    }

    private string _tagName;

    [XmlIgnore]
    public string TagNameAlias
    {
      get { return _tagNameAlias; }
      set
      {
        _tagNameAlias = value;
        OnPropertyChanged("TagNameAlias");
      }
    }
    private string _tagNameAlias;
    
    /// <summary>
    /// Setting ObserverClients or OwnerClientID raises no PropertyChanged, so bound views are not
    /// told of these changes.
    /// </summary>
    [XmlIgnore]
    public List<Guid> ObserverClients
    {
      get { return _observerClients; }
      set
      {
        _observerClients = value;
      }
    }
    private List<Guid> _observerClients;

    [XmlIgnore]
    public Guid OwnerClientID
    {
      get { return _ownerClientID; }
      set
      {
        _ownerClientID = value;
      }
    }
    private Guid _ownerClientID;

    [XmlIgnore]
    public bool IsSelect
    {
      get { return _isSelected; }
      set
      {
        _isSelected = value;
        OnPropertyChanged("IsSelect");
      }
    }
    private bool _isSelected;

    [XmlIgnore]
    public bool IsEnable
    {
      get { return _isEnable; }
      set
      {
        _isEnable = value;
        OnPropertyChanged("IsEnable");
      }
    }
    private bool _isEnable;
    #endregion

    #region Constructors

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor; here every field keeps its default,
    /// so ObserverClients is null.
    /// </summary>
    public TagType()
    {

    }

    /// <summary>
    /// Writes the backing fields directly, so no PropertyChanged is raised during construction;
    /// clientID becomes OwnerClientID.
    /// </summary>
    public TagType(string id,
                  string description,
                  string dataType,
                  string value,
                  string minValue,
                  string maxValue,
                  TagStateType state,
                  TagModeType mode,
                  TagAccessType accessLevel,
                  TagUserLevelType userLevel,
                  TagStatusType status,
                  bool odiVisible,
                  Guid clientID)
    {
      this.idField = id;
      this.descriptionField = description;
      this.dataTypeField = dataType;
      this.valueField = value;
      this.minValueField = minValue;
      this.maxValueField = maxValue;
      this.stateField = state;
      this.modeField = mode;
      this.accessLevelField = accessLevel;
      this.userLevelField = userLevel;
      this.statusField = status;
      this.odiVisibleField = odiVisible;
      this._ownerClientID = clientID;
      // Only this constructor creates the observer list, which starts empty.
      this._observerClients = new List<Guid>();
    }

     #endregion
  }
}
