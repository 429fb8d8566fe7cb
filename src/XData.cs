/*
 * Holds up to LConst.Max_RPM700PIC display pictures in memory, read from files under the
 * application's lib folder, and hands them out as 1024-byte segments. One shared instance is
 * reached through gi. Loading a picture fills one padded buffer and one segment count at that
 * picture's index. PicSelindex chooses which picture's count getPicTotalSegnum and pk1024TotalNum
 * report. A picture must be loaded before getArayDataOfR700RPM_Pic reads it, because its buffer
 * stays null until then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CommLibrary;

namespace TorteDex
{
    public class XData
    {
        public int picSeg_1024Pkindex = 0;
        /// <summary>
        /// Segment count per picture index, written by readPictureFromFile from the file length.
        /// </summary>
        public int[] m_total1024_RPMPicSegNum = new int[LConst.Max_RPM700PIC];

        private static XData _xdata = null;
        public static XData gi
        {
            get
            {
                return ginstance();
            }
        }

        /// <summary>
        /// Creates the instance on first access and returns that same instance on every later
        /// access.
        /// </summary>
        private static XData ginstance()
        {
            if (_xdata == null)
                _xdata = new XData();
            return _xdata;
        }


        /// <summary>
        /// One buffer per picture index, each a whole number of 1024-byte segments long.
        /// </summary>
        private byte[][] m_RPM700Pic;
        byte[] fileData = new byte[LConst.Max_RPM700PIC];
        private int picSelindex;

        public XData()
        {
            if (m_RPM700Pic == null)
                m_RPM700Pic = new byte[LConst.Max_RPM700PIC][];
            if (m_total1024_RPMPicSegNum == null)
                m_total1024_RPMPicSegNum = new int[LConst.Max_RPM700PIC];
        }

        public void initRPM700_PictureData(int indexP,int len)
        {
            // The buffer is filled with 0xFF before the file is copied in, so any bytes past the
            // file's length in the last segment read as 0xFF.
            byte temp = 0xFF;
            int segmentCount = IOBinaryOperation.calcDataSegments_fromFileLen(len);
            // The buffer length is the segment count times 1024: 3 segments give 3072 bytes.
            int bufferLength = segmentCount * LConst.Firmware_Max_len;
            m_RPM700Pic[indexP] = new byte[bufferLength];
            ArrayList list = ArrayList.Repeat(temp, bufferLength);
            list.CopyTo(m_RPM700Pic[indexP], 0);
        }

        public int getPicTotalSegnum()
        {
            return m_total1024_RPMPicSegNum[PicSelindex];
        }
        public int pk1024TotalNum { get { return getPicTotalSegnum(); } }

        public int PicSelindex
        {
            get
            {
                return picSelindex;
            }
            set
            {
                picSelindex = value;
            }
        }

        public bool readPictureFromFile(int flag, string filepath)
        {
            bool bRet = false;
            // A file of length zero leaves both the count and the buffer untouched and returns
            // false.
            int TotalLen = (int)IOBinaryOperation.fileLength(filepath);
            if (TotalLen > 0)
            {
                m_total1024_RPMPicSegNum[flag] = IOBinaryOperation.calcDataSegments_fromFileLen(TotalLen);
                System.Diagnostics.Debug.WriteLine("readFile from local picture index {0}  file length {1}  pack count : {2}   arryassign {3}", flag,TotalLen, IOBinaryOperation.calcDataSegments_fromFileLen(TotalLen),
                    m_total1024_RPMPicSegNum[flag]);
                initRPM700_PictureData(flag, TotalLen);

                fileData = new byte[TotalLen];
                Array.Clear(fileData, 0, TotalLen);

                if (File.Exists(filepath))
                {
                    fileData = IOBinaryOperation.readBinaryFile(filepath, TotalLen);
                    
                    // Copies exactly TotalLen bytes into the start of the padded buffer and leaves
                    // the rest at 0xFF.
                    Array.Copy(fileData, m_RPM700Pic[flag], TotalLen);
                    bRet = true;
                }
            }
            return bRet;
        }



        public byte[] getArayDataOfR700RPM_Pic(int indxP,int index)
        {
            int _pkindex = index;
            // A negative segment index is clamped to 0. An index whose 1024 bytes run past the end
            // of the buffer makes Array.Copy throw.
            if (index < 0)
                _pkindex = 0;

            byte[] output = new byte[LConst.Firmware_Max_len];
            // Segment n starts at byte n × 1024, so segment 2 covers bytes 2048 to 3071.
            Array.Copy(m_RPM700Pic[indxP], _pkindex * LConst.Firmware_Max_len, output, 0, LConst.Firmware_Max_len);
            return output;
        }

        public StringBuilder loadAllPictures()
        {
            StringBuilder bld = new StringBuilder();
            // Tries every index in order and appends each picture's status message. A failed
            // picture does not stop the others.
            for (int i = 0; i < LConst.Max_RPM700PIC; i++)
            {
                bld.Append(loadPicture_fromFile(i));
            }
            return bld;
        }



        public string loadPicture_fromFile(int indexP)
        {
            string info = string.Empty;
            // An out-of-range index returns a message before any file access.
            if ((indexP < 0) || (indexP >= LConst.Max_RPM700PIC))
            {
                info = string.Format("Invalid picture index {0}", indexP);
                return info;
            }
            // The file name comes from LConst.m_PICAray at the same index.
            string filepath = AppDomain.CurrentDomain.BaseDirectory + "lib\\" + LConst.m_PICAray[indexP];
             
            bool bSuccess = false;
            if (File.Exists(filepath))
            {
                System.Diagnostics.Debug.WriteLine("file " + filepath +" is exist ");
                // Any exception while reading is caught and reported as a failed load instead of
                // being thrown to the caller.
                try
                {
                    bSuccess = readPictureFromFile(indexP, filepath);
                }
                catch (Exception cc)
                {
                    System.Diagnostics.Debug.WriteLine(cc.ToString());
                    bSuccess = false;
                }

                if (bSuccess)
                {
                    // Messages number pictures from 1, so index 0 is reported as picture 1.
                    info = string.Format("Loading picture {0} sucessfully!\n", indexP + 1);
                }
                else
                {
                    info = string.Format("Loading picture {0} failure\n", indexP + 1);
                }
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("file " + filepath + " is not exist ");
                info = string.Format("The picture {0} does'nt exist.\n", indexP + 1);
            }

            return info;
        }
    }
}
