/*
 * Holds usage counters for shares, swipes and background changes plus a total time spent. Time is
 * also broken down per VideoType through a list of VideoStatistics entries.
 */
using System;
using System.Collections.Generic;

namespace NorlaTia.Models
{
    public class UserStatistics
    {
        public int NoOfShares { get; set; }
        public int NoOfSwipes { get; set; }
        public int NoOfBGChanged { get; set; }
        public long TimeSpent { get; set; }
        public List<VideoStatistics> VideoStatisticsList { get; set; }
    }

    public class VideoStatistics
    {
        public VideoType Type { get; set; }
        public long TimeSpent { get; set; }
    }
}
