using System;
using System.IO;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using DalneTec.Common.EncryptionDecryption;

namespace DalneTec.DALTATO.Common
{
  /// <summary>
  /// T must be the deriving type itself. The serializer is built for typeof(T), and Deserialize
  /// casts to T.
  /// </summary>
  public class EntityBase<T> : INotifyPropertyChanged
  {
    #region Declaration & Definition

    /// <summary>
    /// Static fields are per closed generic type, so each entity type gets one serializer. It is
    /// reused because building an XmlSerializer is costly.
    /// </summary>
    private static XmlSerializer serializer;

    private static XmlSerializer Serializer
    {
      get
      {
        // If the serializer is not created, then create it.
        if (EntityBase<T>.serializer == null)
        {
          EntityBase<T>.serializer = new XmlSerializer(typeof(T));
        }
        return EntityBase<T>.serializer;
      }
    }
    #endregion

    #region Implement INotifyPropertyChanged Interface

    public event PropertyChangedEventHandler PropertyChanged;
    public virtual void OnPropertyChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region Serialize
    /// <summary>
    /// Serializes current EntityBase object into an XML document
    /// </summary>
    /// <returns>string XML value</returns>
    public virtual string Serialize()
    {
      StreamReader streamReader = null;
      MemoryStream memoryStream = null;
      try
      {
        memoryStream = new MemoryStream();
        Serializer.Serialize(memoryStream, this);
        // Writing leaves the position at the end. Without rewinding, ReadToEnd would return an
        // empty string.
        memoryStream.Seek(0, SeekOrigin.Begin);
        streamReader = new StreamReader(memoryStream);
        return streamReader.ReadToEnd();
      }
      finally
      {
        if (streamReader != null)
          streamReader.Dispose();

        if (memoryStream != null)
          memoryStream.Dispose();
      }
    }

    #endregion

    #region Deserialize

    /// <summary>
    /// De-serializes XML into an EntityBase object
    /// </summary>
    /// <param name="xml">string XML to de-serialize</param>
    /// <param name="obj">Output EntityBase object</param>
    /// <param name="exception">output Exception value if deserialize failed</param>
    /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false.</returns>
    public static bool Deserialize(string xml, out T obj, out System.Exception exception)
    {
      exception = null;
      obj = default(T);
      try
      {
        obj = Deserialize(xml);
        return true;
      }
      catch (System.Exception ex)
      {
        exception = ex;
        return false;
      }
    }

    public static bool Deserialize(string xml, out T obj)
    {
      System.Exception exception = null;
      return Deserialize(xml, out obj, out exception);
    }

    public static T Deserialize(string xml)
    {
      StringReader stringReader = null;
      try
      {
        stringReader = new StringReader(xml);
        // The input must be plain XML. Malformed or mismatched XML throws
        // InvalidOperationException.
        return ((T)Serializer.Deserialize(XmlReader.Create(stringReader)));
      }
      finally
      {
        if (stringReader != null)
          stringReader.Dispose();
      }
    }

    #endregion

    #region Save To File
    /// <summary>
    /// Save current EntityBase object as an XML to file
    /// </summary>
    /// <param name="fileName">full file path and name to save into</param>
    /// <param name="exception">output Exception value if failed</param>
    /// <returns>true if successful; otherwise, false.</returns>
    public virtual bool SaveToFile(string fileName, out System.Exception exception)
    {
      exception = null;
      try
      {
        SaveToFile(fileName);
        return true;
      }
      catch (System.Exception ex)
      {
        exception = ex;
        return false;
      }
    }

    public virtual void SaveToFile(string fileName)
    {
      StreamWriter streamWriter = null;
      try
      {
        // Serializing before CreateText means a serialization failure leaves an existing file
        // untouched. CreateText truncates the file.
        string contents = Serialize();
        FileInfo info = new FileInfo(fileName);
        streamWriter = info.CreateText();
        // The file holds the encrypted text written as a single line. LoadFromFile reverses this
        // with DecryptString.
        contents = Cryptology.EncryptString(contents);
        streamWriter.WriteLine(contents);
        streamWriter.Close();
      }
      finally
      {
        if (streamWriter != null)
          streamWriter.Dispose();
      }
    }

    #endregion

    #region Load From File

    /// <summary>
    /// Loads an EntityBase object from an XML file
    /// </summary>
    /// <param name="fileName">full file path and name to load from</param>
    /// <param name="obj">Output EntityBase object</param>
    /// <param name="exception">output Exception value if load failed</param>
    /// <returns>true if deserialize is successful; otherwise, false.</returns>
    public static bool LoadFromFile(string fileName, out T obj, out System.Exception exception)
    {
      exception = null;
      obj = default(T);
      try
      {
        obj = LoadFromFile(fileName);
        return true;
      }
      catch (System.Exception ex)
      {
        exception = ex;
        return false;
      }
    }

    public static bool LoadFromFile(string fileName, out T obj)
    {
      System.Exception exception = null;
      return LoadFromFile(fileName, out obj, out exception);
    }

    public static T LoadFromFile(string fileName)
    {
      FileStream fileStream = null;
      StreamReader streamReader = null;
      try
      {
        fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
        streamReader = new StreamReader(fileStream);
        string fileContent = streamReader.ReadToEnd();
        // The file is closed before decrypting and parsing, so the handle is not held during that
        // work. The later Dispose calls on closed streams do nothing.
        streamReader.Close();
        fileStream.Close();

        fileContent = Cryptology.DecryptString(fileContent);
        return Deserialize(fileContent);
      }
      finally
      {
        if (fileStream != null)
          fileStream.Dispose();

        if (streamReader != null)
          streamReader.Dispose();
      }
    }

    /// <summary>
    /// Expects already-decrypted XML. No decryption is applied here, unlike LoadFromFile.
    /// </summary>
    public static T ReadFromString(string fileContent)
    {
      return Deserialize(fileContent);
    }

    #endregion
  }
}
