/*
 * Declares the contract for a tag data store. It accepts queued DataTag batches and answers
 * time-range queries, optionally filtered by tag IDs. It also deletes ranges and offers archive,
 * close and two initialize overloads.
 */
using System;
using System.Collections.Generic;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.DALTATO.Common.EntityDataModel;

namespace DalneTec.Tags
{
    public interface IDataLogger
    {
        /// <summary>
        /// The time-based strategy calls this once per five-second flush, passing the drained
        /// batch.
        /// </summary>
        void Log(Queue<DataTag> tags);

        IEnumerable<TagId> QueryTagsAvailable(DateTime dtFrom, DateTime dtTo);

        IEnumerable<DataTag> Query(DateTime dtFrom, DateTime dtTo);

        IEnumerable<DataTag> Query(DateTime dtFrom);

        IEnumerable<DataTag> QueryWithFilter(DateTime dtFrom, DateTime dtTo, IEnumerable<TagId> tagIds);

        void DeleteLoggedData(DateTime dtFrom, DateTime dtTo);

        void DeleteLoggedData(DateTime dtFrom);

        void Archive();

        void Close();

        void Initialize(DataLogSettings dataLogSettings);
        void Initialize(LogSettings dataLogSettings);
    }
}
