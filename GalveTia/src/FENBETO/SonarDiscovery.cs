/*
 * Finds sonar units on the network and builds a SonarInfo snapshot of each one. FindSonar runs a
 * discovery agent for Timeout seconds and then stops it. It then opens every reported address over
 * "NET" and reads the model, firmware, name and heads of each unit through FillHeadInfo. Each
 * Sonar is disposed before the next address is opened.
 */
using System.Threading;
using System.Collections.Generic;

using ZALVENOR;

namespace FENBETO
{
    public class SonarDiscovery
    {
        public SonarDiscovery()
        {
            // The default wait is 5 seconds, and FindSonar blocks the calling thread for that
            // long.
            this.Timeout = 5;
        }

        public HeadInfo[] FillHeadInfo(Sonar s)
        {
            int numHeads = s.HeadCount;
            List<HeadInfo> headInfo = new List<HeadInfo>();

            for (int i=0; i< numHeads; i++)
            {
                Head head = s.GetHead(i);
                string headName = head.HeadName;
                int freq = head.CenterFreq;
                // Integer division truncates the value. For example, 455000 becomes 455 and 999
                // becomes 0.
                freq /= 1000;
                string freqStr = freq.ToString();
                HeadInfo info = new HeadInfo(headName, freqStr);
                headInfo.Add(info);
            }
            return headInfo.ToArray();
        }

        public int Timeout { get; set; }

        public SonarInfo[] FindSonar()
        {
            // The agent is disposed even when a unit found cannot be opened or read.
            using (SonarDiscoveryAgent sda = new SonarDiscoveryAgent())
            {
                sda.Start();

                // Timeout is in seconds, so the default of 5 sleeps 5000 ms while the agent runs.
                Thread.Sleep(Timeout*1000);
            
                sda.Stop();

                int sonarCnt = sda.SonarCount;

                List<SonarInfo> si = new List<SonarInfo>();
                for (int i = 0; i < sonarCnt; i++)
                {
                    string ipaddr = sda.GetSonarInfo(i);
                    using (Sonar s = new Sonar())
                    {
                        // If Open throws, the exception leaves FindSonar and the units already
                        // gathered are lost.
                        s.Open("NET", ipaddr);
                        HeadInfo[] hi = FillHeadInfo(s);
                        SonarInfo sonarInfo = new SonarInfo(ipaddr, s.SonarModelName, hi, s.FirmwareRevision, s.SonarName);
                        si.Add(sonarInfo);
                    }
                }

                return si.ToArray();
            }
        }

    }
}
