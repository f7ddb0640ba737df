/*
 * A contract for loggers that take a queue of data tags and return the tags logged between two
 * times, optionally filtered by tag id.
 */
using DalneTec.Common.Model;

using System;
using System.Collections.Generic;

namespace DalneTec.Common.Logging;

public interface IDataLogger
{
    void Log(Queue<DataTag> tags);
    IEnumerable<DataTag> Query(DateTime dtFrom, DateTime dtTo);
    IEnumerable<DataTag> QueryWithFilter(DateTime dtFrom, DateTime dtTo, IEnumerable<TagId> tagIds);
}
