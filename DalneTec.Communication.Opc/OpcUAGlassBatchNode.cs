/*
 * Builds a folder of read-only OPC UA variables under a device's folder that describe a grid of
 * rows by columns. Each cell gets a batch percentage and a batch alarm flag, and each row and each
 * column gets a total batch percentage. The constructor creates the folder, and
 * CreateGlassBatchNodes fills it and returns it. Names use one-based row and column numbers padded
 * to two digits, built by the three private helpers.
 */
using DalneTec.Common;

using Opc.UaFx;

namespace DalneTec.Communication.Opc
{
    internal class OpcUAGlassBatchNode
    {
        private readonly OpcFolderNode _rootNode;
        private readonly string _deviceName;

        public OpcUAGlassBatchNode(OpcFolderNode deviceFolderNode, string deviceName)
        {
            this._rootNode = new OpcFolderNode(deviceFolderNode, OpcUAConstants.GlassBatchFolderNode);
            _deviceName = deviceName;
        }

        /// <summary>
        /// For rowCount 2 and colCount 3 this creates 2*3*2 = 12 cell variables, 2 row totals and 3
        /// column totals, 17 in all. A zero or negative rowCount skips the cells and row totals,
        /// but column totals are still made for a positive colCount, and the reverse holds for
        /// colCount.
        /// </summary>
        public IOpcNode CreateGlassBatchNodes(int rowCount, int colCount)
        {
            for (int rowCounter = 0; rowCounter < rowCount; rowCounter++)
            {
                for (int colCounter = 0; colCounter < colCount; colCounter++)
                {
                    // Row 0, column 9 gives "CellR01C10", so the percent node is named the device
                    // name plus "_CellR01C10BatchPercent".
                    string cellName = CreateCellTags(rowCounter, colCounter);
                    OpcDataVariableNode<double> opcVariableBatchPercent = new OpcDataVariableNode<double>(_rootNode, _deviceName + "_" + cellName + "BatchPercent", 0);
                    opcVariableBatchPercent.Tag = new TagId(_deviceName, cellName + "BatchPercent");
                    opcVariableBatchPercent.AccessLevel = OpcAccessLevel.CurrentRead;
                    opcVariableBatchPercent.Description = $"Batch Percent of Row{rowCounter + 1} and Column{colCounter + 1} Cell";
                    OpcDataVariableNode<bool> opcVariableBatchAlarm = new OpcDataVariableNode<bool>(_rootNode, _deviceName + "_" + cellName + "BatchAlarm", false);
                    opcVariableBatchAlarm.Tag = new TagId(_deviceName, cellName + "BatchAlarm");
                    opcVariableBatchAlarm.AccessLevel = OpcAccessLevel.CurrentRead;
                    opcVariableBatchAlarm.Description = $"Batch Alarm of Row{rowCounter + 1} and Column{colCounter + 1} Cell";
                }
                // A row total is created once per row, after that row's cells.
                string rowName = CreateRowTags(rowCounter);
                OpcDataVariableNode<double> opcVariableRowBatchPercent = new OpcDataVariableNode<double>(_rootNode, _deviceName + "_" + rowName + "BatchPercent", 0);
                opcVariableRowBatchPercent.Tag = new TagId(_deviceName, rowName + "BatchPercent");
                opcVariableRowBatchPercent.AccessLevel = OpcAccessLevel.CurrentRead;
                opcVariableRowBatchPercent.Description = $"Total Batch Percent of Row{rowCounter + 1} Cell";
            }
            // Column totals need a separate pass because each column spans every row.
            for (int colCounter = 0; colCounter < colCount; colCounter++)
            {
                string columnName = CreateColumnTags(colCounter);
                OpcDataVariableNode<double> opcVariableColBatchPercent = new OpcDataVariableNode<double>(_rootNode, _deviceName + "_" + columnName + "BatchPercent", 0);
                opcVariableColBatchPercent.Tag = new TagId(_deviceName, columnName + "BatchPercent");
                opcVariableColBatchPercent.AccessLevel = OpcAccessLevel.CurrentRead;
                opcVariableColBatchPercent.Description = $"Total Batch Percent of Column{colCounter + 1} Cell";
            }
            return _rootNode;
        }

        private static string CreateCellTags(int row, int column)
        {
            // PadLeft pads only up to two digits, so indexes from 99 upward give three digits, for
            // example row index 99 gives "R100".
            return "CellR" + (row + 1).ToString().PadLeft(2, '0') + "C" + (column + 1).ToString().PadLeft(2, '0');
        }

        private static string CreateRowTags(int row)
        {
            return "Row" + (row + 1).ToString().PadLeft(2, '0');
        }

        private static string CreateColumnTags(int column)
        {
            return "Col" + (column + 1).ToString().PadLeft(2, '0');
        }
    }
}
