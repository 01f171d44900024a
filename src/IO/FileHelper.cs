/*
 * File helpers built on plain stream reads. Compare checks two files byte-wise in 16 KB blocks.
 * Two line-index builders map each zero-based line number to its start offset and byte length,
 * found from the offsets just past each '\n' byte; the length includes the line break, and the
 * line count reuses this index. CopyIfChanged copies only when the destination is missing, has a
 * different length or is older than the source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace JalviRel.IO
{
    public static class FileHelper
    {
        /// <summary>
        /// Returns 0 for identical contents and -1 or 1 otherwise; a missing x gives -1 even when y
        /// is missing too, and any exception while reading also gives -1.
        /// </summary>
        public static int Compare(string x, string y)
        {
            if (!File.Exists(x))
                return -1;
            if (!File.Exists(y))
                return 1;

            var compareValue = 0;
            var bufferX = new byte[16384];
            var bufferY = new byte[16384];
            var readXLen = 0;
            var readYLen = 0;
            FileStream streamX = null;
            FileStream streamY = null;

            try
            {
                streamX = new FileStream(x, FileMode.Open, FileAccess.Read, FileShare.Read, 16384);
                streamY = new FileStream(y, FileMode.Open, FileAccess.Read, FileShare.Read, 16384);
                while (true)
                {
                    readXLen = streamX.Read(bufferX, 0, bufferX.Length);
                    readYLen = streamY.Read(bufferY, 0, bufferY.Length);

                    // Reads are paired block by block, so a shorter read from one file ends the
                    // comparison and orders that file first; two zero-length reads mean both files
                    // ended together with equal contents.
                    if (readXLen < readYLen)
                    {
                        compareValue = -1;
                        break;
                    }
                    else if (readXLen > readYLen)
                    {
                        compareValue = 1;
                        break;
                    }
                    else if (readXLen == 0)
                    { 
                        //已经没有内容了
                        break;
                    }

                    // A nonzero result from the block comparison is returned as it is.
                    compareValue = ByteArrayUtil.UnsafeCompare(bufferX, 0, bufferY, 0, 16384);
                    if (compareValue != 0)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                //出现异常，认为文件不相同
                compareValue = -1;
            }
            finally
            {
                if (streamX != null)
                {
                    streamX.Close();
                }
                if (streamY != null)
                {
                    streamY.Close();
                }
            }

            return compareValue;
        }
        public static IDictionary<int, TextLineInfo> GetTextFileLinePosition(string filePath)
        {
            var resultDict = new Dictionary<int, TextLineInfo>();
            var tmpList = new List<long>(4096);
            var fileInfo = new FileInfo(filePath);
            // An empty file returns an empty dictionary before the stream is opened.
            if (fileInfo.Length > 0)
            {
                tmpList.Add(0);
            }
            else
            {
                return resultDict;
            }

            using (var tmpStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var buffer = new byte[1024 * 1024];
                var readLen = 0;
                var currPos = 0L;
                do
                {
                    // The position is taken before Read so that i can be turned into an absolute
                    // file offset.
                    currPos = tmpStream.Position;
                    readLen = tmpStream.Read(buffer, 0, buffer.Length);
                    if (readLen > 0)
                    {
                        for (int i = 0; i < readLen; i++)
                        {
                            if (buffer[i] == '\n')
                            {
                                tmpList.Add(currPos + i + 1);
                            }
                        }
                    }
                } while (readLen > 0);
            }

            var lastPos = tmpList[tmpList.Count - 1];
            // Without this step, a trailing '\n' would produce a final zero-length line that
            // starts at the end of the file.
            if (lastPos >= fileInfo.Length)
            {
                tmpList.RemoveAt(tmpList.Count - 1);
            }

            // Each entry only reads the finished offset list, so entries can be built in parallel;
            // Dictionary does not support concurrent Add, so each insert is made under a lock on
            // it.
            Parallel.For(0, tmpList.Count, (i) => 
            {
                var startPos = tmpList[i];
                TextLineInfo tmpInfo = null;
                if (i < tmpList.Count - 1)
                {
                    tmpInfo = new TextLineInfo()
                    {
                        LineIndex = i,
                        Position = startPos,
                        Length = (int)(tmpList[i + 1] - startPos),
                    };
                }
                else
                {
                    // The last line runs to the end of the file, since no later offset bounds it.
                    tmpInfo = new TextLineInfo()
                    {
                        LineIndex = i,
                        Position = startPos,
                        Length = (int)(fileInfo.Length - startPos),
                    };
                }
                lock (resultDict)
                {
                    resultDict.Add(i, tmpInfo);
                }
            });
            return resultDict;
        }
        /// <summary>
        /// Builds the same index as the path overload, but sequentially and from a caller-owned
        /// stream, which is rewound to the start before the scan and again afterwards.
        /// </summary>
        public static IDictionary<int, TextLineInfo> GetTextFileLinePosition(FileStream stream, int bufferLen)
        { 
            var resultDict = new Dictionary<int, TextLineInfo>();
            var tmpList = new List<long>(4096);
            if (stream.Length > 0)
            {
                tmpList.Add(0);
            }
            else
            {
                return resultDict;
            }

            stream.Seek(0, SeekOrigin.Begin);

            var buffer = new byte[bufferLen];
            var currPos = stream.Position;
            var readLen = stream.Read(buffer, 0, buffer.Length);
            if (readLen > 0)
            {
                for (int i = 0; i < readLen; i++)
                {
                    if (buffer[i] == '\n')
                    {
                        tmpList.Add(currPos + i + 1);
                    }
                }
            }

            stream.Seek(0, SeekOrigin.Begin);

            var lastPos = tmpList[tmpList.Count - 1];
            if (lastPos >= stream.Length)
            {
                tmpList.RemoveAt(tmpList.Count - 1);
            }

            for (int i = 0; i < tmpList.Count; i++)
            {
                var startPos = tmpList[i];
                TextLineInfo tmpInfo = null;
                if (i < tmpList.Count - 1)
                {
                    tmpInfo = new TextLineInfo()
                    {
                        LineIndex = i,
                        Position = startPos,
                        Length = (int)(tmpList[i + 1] - startPos),
                    };
                }
                else
                {
                    tmpInfo = new TextLineInfo()
                    {
                        LineIndex = i,
                        Position = startPos,
                        Length = (int)(stream.Length - startPos),
                    };
                }
                resultDict.Add(i, tmpInfo);
            }

            return resultDict;
        }
        /// <summary>
        /// Counts lines by building the full index, so a file without a final break still counts
        /// its last line and an empty file counts 0.
        /// </summary>
        public static int GetTextFileLineCount(string filePath)
        {
            return GetTextFileLinePosition(filePath).Count;
        }
        /// <summary>
        /// Returns true only when it copied. The destination is overwritten when its length differs
        /// or when the source's last write time is later; a missing source returns false without
        /// touching the destination.
        /// </summary>
        public static bool CopyIfChanged(string sourceFilePath, string destFilePath)
        { 
            var sourceFileInfo = new FileInfo(sourceFilePath);
            var destFileInfo = new FileInfo(destFilePath);
            if (!sourceFileInfo.Exists)
            {
                return false;
            }

            bool copy = false;

            if(destFileInfo.Exists) 
            {
                if (destFileInfo.Length != sourceFileInfo.Length)
                { 
                    copy = true;
                }

                if (sourceFileInfo.LastWriteTime > destFileInfo.LastWriteTime)
                {
                    copy = true;
                }
            }
            else
            {
                copy = true;
            }

            if (copy) 
            {
                File.Copy(sourceFilePath, destFilePath, true);
                return true;
            }

            return false;
        }
    }
}
