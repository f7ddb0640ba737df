/*
 * Implements IDataLoggingFactory with a Log method that accepts a batch of tags and does nothing
 * with it.
 */
using DalneTec.Common;
using DalneTec.DALTATO.Common;
using DalneTec.DALTATO.Common.EntityDataModel;
using System.Collections.Generic;

namespace DalneTec.Tags.DataLogging
{
    
    public class DataLoggingFactory : IDataLoggingFactory
    {
        public void Log( Queue<DataTag> tags )
        {
        }
    }
}
