/*
 * Stores a two-dimensional float grid in a binary file and reads it back, and grows a stored grid
 * one column at a time. Save writes two Int32 headers, width then height, followed by every value
 * with x as the outer loop and y as the inner loop; LoadProduct reads in that same order.
 * AppendLine loads the existing grid, copies it into one wider array, puts the new line in the
 * last column and saves the whole file again.
 */
using System;
using System.IO;

namespace DalneTec.Processors.Applications.ASPS
{
    public static class ProductWriter
    {
        /// <summary>
        /// FileMode.Create replaces any existing file, so the whole grid is rewritten on every
        /// call.
        /// </summary>
        public static bool Save(float[,] product, string filePath)
        {
            using (BinaryWriter writer = new BinaryWriter(new FileStream(filePath, FileMode.Create)))
            {
                int width = product.GetLength(0);
                int height = product.GetLength(1);
                writer.Write(width);
                writer.Write(height);
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        writer.Write(product[x, y]);
                    }
                }
                writer.Close();
                // The return value only reports whether the file exists after writing.
                if (File.Exists(filePath)) return true;
                return false;
            }
        }

        public static bool AppendLine(float[] line, string filePath)
        {
            float[,] original;
            if (File.Exists(filePath))
            {
                original = LoadProduct(filePath);
            }
            else
            {
                // With no file yet, an empty 0-wide grid takes its height from the line, so the
                // first call creates a 1 × line.Length grid.
                original = new float[0, line.Length];
            }
            int width = original.GetLength(0);
            int height = original.GetLength(1);
            // For a stored 5 × 480 grid the new array is 6 × 480 and the line fills column 5.
            float[,] withAddition = new float[width + 1, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    withAddition[x, y] = original[x, y];
                }
            }
            // If the line is shorter than the stored height, the remaining cells of the new column
            // stay 0.
            for (int h = 0; h < line.Length; h++)
            {
                withAddition[width, h] = line[h];
            }
            return Save(withAddition, filePath);
        }

        public static float[,] LoadProduct(string filePath)
        {
            float[,] loadedProduct;
            using (BinaryReader loadedFile = new BinaryReader(new FileStream(filePath, FileMode.Open)))
            {
                var loadedWidth = loadedFile.ReadInt32();
                var loadedHeight = loadedFile.ReadInt32();
                loadedProduct = new float[loadedWidth, loadedHeight];
                for (int x = 0; x < loadedWidth; x++)
                {
                    for (int y = 0; y < loadedHeight; y++)
                    {
                        // Each value is rebuilt from the four bytes BinaryWriter.Write wrote for
                        // that float.
                        var val = BitConverter.ToSingle(loadedFile.ReadBytes(4), 0);
                        loadedProduct[x, y] = val;
                    }
                }
                loadedFile.Close();
            }
            return loadedProduct;
        }
    }
}
