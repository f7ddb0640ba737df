/*
 * Declares a store for recordings and named settings. Recordings can be added, checked, relabeled
 * and deleted. They can be listed by time range, by camera type within a range, or by date with a
 * selection offset. Frames of a recording are fetched with an expression string. Settings entries,
 * keyed by name, can be added, read, listed, updated, deleted and renamed.
 */
using DalneTec.DALTATO.Common.EntityDataModel;
using System.Collections.Generic;
using System;
namespace DalneTec.Tags
{
    public interface IRecordingDB
    {

        void DeleteRecording(string path);

        void UpdateRecordingLabel(int recordingId, string label);

        double GetCount(DateTime recordedToDate);

        bool CheckRecording(string fileName, string deviceName, int cameraType);

        IEnumerable<Recording> GetRecordings(DateTime fromTime, DateTime toTime);

        IEnumerable<Recording> GetRecordings(DateTime fromTime);

        IEnumerable<Recording> GetRecordings(int cameraType, DateTime fromTime, DateTime toTime);

        IEnumerable<Recording> GetRecordings(DateTime recordedToDate, int selectionOffset);

        void AddRecording(Recording recording);

        IEnumerable<Frame> GetFrames(int recordingId, string expressionString);

        Recording GetRecording(string filePath);

        void AddSetting(DALTATO.Common.EntityDataModel.Settings setting);

        DALTATO.Common.EntityDataModel.Settings GetSetting(string settingName);

        IEnumerable<String> GetSettingNames();

        void UpdateSetting(DALTATO.Common.EntityDataModel.Settings setting);

        void DeleteSetting(string settingName);

        void ChangeSettingName(string oldName, string newName);



    }
}
