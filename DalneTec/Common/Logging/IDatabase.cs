/*
 * A database logger that also lists the tag ids logged in a range, and queries or deletes logged
 * data from a start time, with or without an end time.
 */
using DalneTec.Common.Model;

using System;
using System.Collections.Generic;

namespace DalneTec.Common.Logging;

public interface IDatabase : IDataLogger
{
    IEnumerable<TagId> QueryTagsAvailable(DateTime dtFrom, DateTime dtTo);

    IEnumerable<DataTag> Query(DateTime dtFrom);

    void DeleteLoggedData(DateTime dtFrom, DateTime dtTo);

    void DeleteLoggedData(DateTime dtFrom);
}
