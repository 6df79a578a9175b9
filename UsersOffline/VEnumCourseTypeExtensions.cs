/*
 * Maps VEnumCohort values to fixed label strings held in a static dictionary; ToStringValue
 * returns "Not specified" for any value that has no entry.
 */
namespace UsersOffline
{
	public static class VEnumCourseTypeExtensions
	{
		// соответствие - описание
		static System.Collections.Generic.Dictionary<VEnumCohort, string> _Description = new System.Collections.Generic.Dictionary<VEnumCohort, string> { 
			{VEnumCohort.Test, "RM-Exam"} , 
			{VEnumCohort.New, "RM-New"},
			{VEnumCohort.Recommended, "RM-Recommended"},
			{VEnumCohort.Demo, "RM-Demo"},
			{VEnumCohort.Practice, "RM-Practice"},
			{VEnumCohort.RMCurriculum, "rm_curriculum"}
		};

		public static string ToStringValue(this VEnumCohort aType)
		{
			string description;
			// For example, VEnumCohort.Demo yields "RM-Demo".
			if (_Description.TryGetValue(aType, out description)) {
				return description;
			} else {
				return "Not specified";
			}
		}		
	}
}
