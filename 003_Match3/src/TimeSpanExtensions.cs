/*
 * Formats a duration as its two largest units, chosen by the first non-zero of days, hours and
 * minutes.
 */
using System;
using UnityEngine;

public static class TimeSpanExtensions
{
	public static string PrettyFormat(this TimeSpan timeSpan)
	{
		string ret;
		if (timeSpan.Days > 0)
		{
			// For example, 1 day 5 hours gives 01d05h, and 90 seconds gives 01m30s.
			ret = timeSpan.ToString(@"dd\dhh\h");
		}
		else if (timeSpan.Hours > 0)
		{
			ret = timeSpan.ToString(@"hh\hmm\m");
		}
		else if (timeSpan.Minutes > 0)
		{
			ret = timeSpan.ToString(@"mm\mss\s");
		}
		else
		{
			ret = timeSpan.ToString(@"ss\s");
		}

		return ret;
	}
}
