/*
 * Holds the settings for one device connection: link type and protocol, serial-port parameters,
 * phone and TCP endpoint, retry values, history and graph depths, and descriptive labels. The
 * constructor fills defaults, CopyFrom copies another instance and Equals compares two instances.
 * All three handle the same eighteen fields, so a new field has to be added to each of them or
 * copies and comparisons will silently ignore it.
 */
using System;
using System.IO.Ports;

namespace Communications
{
    public class CommunicationSettings
    {
        /// <summary>
        /// Both enums are nested in CommunicationParams; these two fields select how the remaining
        /// fields are interpreted.
        /// </summary>
        public CommunicationParams.tType CommunicationType;
        public CommunicationParams.tProtocol Protocol;
        public string CommPort;
        public int HartAddr;
        public int BaudRate;
        public string PhoneNumber;
        public string IpAddress;
        public int IpPort;
        public int RepeatTout;
        public int RepeatCnt;
        public int HistoryDepth;
        public int PointsOnGraph;
        public string Name;
        public string Address;
        public string Comment;
        public int NetAddr;

        /// <summary>
        /// Parity and StopBits are the System.IO.Ports enums and apply to the serial link.
        /// </summary>
        public Parity Parity;
        public StopBits StopBits;

          public CommunicationSettings()
        {
            this.CommunicationType = CommunicationParams.tType.directcom;
            // The defaults describe Modbus RTU on a direct COM1 link at 19200 baud with no parity
            // and one stop bit.
            this.Protocol = CommunicationParams.tProtocol.modbusrtu;
            this.CommPort = "COM1";
            this.BaudRate = 19200;
            this.HartAddr = 0;
            this.PhoneNumber = "1234567890";
            this.IpAddress = "127.0.0.1";
            // 502 is the standard Modbus TCP port.
            this.IpPort = 502;
            this.RepeatTout = 3000;
            this.RepeatCnt = 3;
            this.HistoryDepth = 1000;
            this.PointsOnGraph = 250;

            this.Name = "---";
            this.Address = "---";
            this.Comment = "---";
            this.NetAddr = 0;
            this.Parity = Parity.None;
            this.StopBits = StopBits.One;
        }
         /// <summary>
         /// Plain field assignment. The string fields end up referring to the same string instances
         /// as src, which cannot change because strings are immutable. A null src throws
         /// NullReferenceException.
         /// </summary>
         public void CopyFrom(CommunicationSettings src)
        {
            this.CommunicationType = src.CommunicationType;
            this.Protocol = src.Protocol;
            this.CommPort = src.CommPort;
            this.BaudRate = src.BaudRate;
            this.HartAddr = src.HartAddr;
            this.PhoneNumber = src.PhoneNumber;
            this.IpAddress = src.IpAddress;
            this.IpPort = src.IpPort;
            this.RepeatTout = src.RepeatTout;
            this.RepeatCnt = src.RepeatCnt;
            this.HistoryDepth = src.HistoryDepth;
            this.PointsOnGraph = src.PointsOnGraph;

            this.Name = src.Name;
            this.Address = src.Address;
            this.Comment = src.Comment;
            this.NetAddr = src.NetAddr;
            this.Parity = src.Parity;
            this.StopBits = src.StopBits;
        }
        /// <summary>
        /// This is an overload, not an override of object.Equals, so collections, object.Equals and
        /// == still compare references and GetHashCode is unchanged. A null cmp throws, and so does
        /// a null string field on this instance. String fields are compared ordinally and
        /// case-sensitively.
        /// </summary>
        public bool Equals(CommunicationSettings cmp)
        {
           int cntDifference;

           // Every field is checked without an early exit. The result is true only when the count
           // of differing fields stays 0.
           cntDifference = 0;

           if (this.CommunicationType != cmp.CommunicationType)
           {
               cntDifference++;
           }
           if (this.Protocol != cmp.Protocol)
           {
               cntDifference++;
           }
           if (!this.CommPort.Equals(cmp.CommPort))
           {
               cntDifference++;
           }
           if (this.BaudRate != cmp.BaudRate)
           {
               cntDifference++;
           }
           if (this.HartAddr != cmp.HartAddr)
           {
               cntDifference++;
           }
           if (!this.PhoneNumber.Equals(cmp.PhoneNumber))
           {
               cntDifference++;
           }
           if (!this.IpAddress.Equals(cmp.IpAddress))
           {
               cntDifference++;
           }
           if (this.IpPort != cmp.IpPort)
           {
               cntDifference++;
           }
           if (this.RepeatTout != cmp.RepeatTout)
           {
               cntDifference++;
           }
           if (this.RepeatCnt != cmp.RepeatCnt)
           {
               cntDifference++;
           }
           if (this.HistoryDepth != cmp.HistoryDepth)
           {
               cntDifference++;
           }
           if (this.PointsOnGraph != cmp.PointsOnGraph)
           {
               cntDifference++;
           }
            
           if (!this.Name.Equals(cmp.Name))
           {
               cntDifference++;
           }
           if (!this.Address.Equals(cmp.Address))
           {
               cntDifference++;
           }
           if (!this.Comment.Equals(cmp.Comment))
           {
               cntDifference++;
           }
           if (this.NetAddr != cmp.NetAddr)
           {
               cntDifference++;
           }
           if (this.Parity != cmp.Parity)
           {
               cntDifference++;
           }
           if (this.StopBits != cmp.StopBits)
           {
               cntDifference++;
           }
           return (cntDifference == 0);
        }
    }
}
