using DalneTec.DALTATO.Common.EntityDataModel;

namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// Callback delegate executed when a call to to query logged data is executed.
    /// </summary>
    /// <param name="loggedDataTags">
    /// Array of DataTags returned from the query.
    /// </param>
    /// <param name="count">
    /// Total count of records found in a query on the Database.
    /// </param>
    /// <param name="queriedDataCount">
    /// Total count of records returned from the query.
    /// </param>
    public delegate void QueryDataCallbackDelegate(DataTag[] loggedDataTags, int count, int queriedDataCount);
}
