namespace DalneTec.Common.Settings.SlagDetection;

/// <summary>
/// Five user data values logged with a tap (tags UserDataTag1 to UserDataTag5) and the names
/// they are shown under.
/// </summary>
public class SlagUserDataTagSettings
{
    private const string TagNamePrefix = "UserDataTag";

    public SlagUserDataTagSettings()
    {
    }

    public SlagUserDataTagSettings(double userDataTag1, double userDataTag2, double userDataTag3, double userDataTag4,
        double userDataTag5, string userDataTag1Name, string userDataTag2Name, string userDataTag3Name,
        string userDataTag4Name, string userDataTag5Name)
    {
        UserDataTag1 = userDataTag1;
        UserDataTag2 = userDataTag2;
        UserDataTag3 = userDataTag3;
        UserDataTag4 = userDataTag4;
        UserDataTag5 = userDataTag5;
        UserDataTag1Name = userDataTag1Name;
        UserDataTag2Name = userDataTag2Name;
        UserDataTag3Name = userDataTag3Name;
        UserDataTag4Name = userDataTag4Name;
        UserDataTag5Name = userDataTag5Name;
    }

    public double UserDataTag1 { get; set; }
    public double UserDataTag2 { get; set; }
    public double UserDataTag3 { get; set; }
    public double UserDataTag4 { get; set; }
    public double UserDataTag5 { get; set; }
    public string UserDataTag1Name { get; set; }
    public string UserDataTag2Name { get; set; }
    public string UserDataTag3Name { get; set; }
    public string UserDataTag4Name { get; set; }
    public string UserDataTag5Name { get; set; }

    /// <summary>
    /// A user data tag's given name; any other tag, or one with no name given, keeps its own.
    /// </summary>
    public string GetDisplayName(string tagName)
    {
        var name = Index(tagName) switch
        {
            1 => UserDataTag1Name,
            2 => UserDataTag2Name,
            3 => UserDataTag3Name,
            4 => UserDataTag4Name,
            5 => UserDataTag5Name,
            _ => null
        };
        return string.IsNullOrWhiteSpace(name) ? tagName : name;
    }

    /// <summary>
    /// A user data tag's value; 0 for any other tag.
    /// </summary>
    public double GetUserDataTagValue(string tagName)
    {
        return Index(tagName) switch
        {
            1 => UserDataTag1,
            2 => UserDataTag2,
            3 => UserDataTag3,
            4 => UserDataTag4,
            5 => UserDataTag5,
            _ => 0
        };
    }

    private static int Index(string tagName)
    {
        return tagName != null && tagName.StartsWith(TagNamePrefix) && int.TryParse(tagName.AsSpan(TagNamePrefix.Length), out var index) ? index : 0;
    }
}
