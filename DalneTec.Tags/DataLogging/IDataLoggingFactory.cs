/*
 * Declares a single Log method that takes a queue of DataTag values.
 */
using DalneTec.Common.Settings;
using DalneTec.DALTATO.Common.EntityDataModel;
using System.Collections.Generic;

namespace DalneTec.Tags.DataLogging
{
    public interface IDataLoggingFactory
    {
        void Log(Queue<DataTag> tags);
    }
}
