/*
 * Contracts for exchanging scan commands and line data over a stream: a factory builds an
 * IScanStreamData from a stream and a broker configuration, and the properties of IScanStreamData
 * hold the current line's data.
 */
using DalneTec.Common.Settings;
using System.IO;
using System.IO.Pipes;

namespace DalneTec.Devices.Api;

public interface IScanStreamData
{
    int WriteCommand(BrokerConfiguration brokerConfiguration);
    int ReadCmdResp();
    int WriteData();
    int ReadData();

    int LineNumber { get; set; }
    int MMStartOfProduct { get; set; }
    short[] LineData { get; set; }
    bool IsWholeProductDetected { get; set; }
}
public interface IScanStreamFactory
{
    IScanStreamData Create(Stream pipeClient, BrokerConfiguration brokerConfiguration);
}
