/*
 * Tracks the widest time span seen: start begins far in the future and end at the minimum, so the
 * first UpdateDateTime sets both and later calls only widen.
 */
using System;

namespace DalleRex.Export
{
	public class AutoExportLoggingFunction
	{
		public DateTime StartTime=new DateTime (2099,1,1,0,0,0,0);
		public DateTime EndTime=DateTime.MinValue;
		public string Description="";

		public AutoExportLoggingFunction(string strDescription)
		{
			Description=strDescription;
		}

		public void UpdateDateTime(DateTime newStartTime, DateTime newEndTime)
		{
			if (newStartTime<StartTime)
			{
				StartTime=newStartTime;
			}
		
			if (newEndTime>EndTime)
			{
				EndTime=newEndTime;
			}
		}
	}
}
