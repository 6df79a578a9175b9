/*
 * Writes user enrolments and cohort memberships to SQLite tables through VHelperSQLite, and
 * removes all of a login's enrolments. Each insert fills a column collection keyed by table column
 * names and passes "or replace" to vmInsert, returning whatever vmInsert returns.
 */
using HelperSQLite;

namespace UsersOffline
{
	/// <summary>
	/// Description of VDBUsers.
	/// </summary>
	public static class VDBUsers
	{
		public static long vmEdEnrollUser(long aAttempt, long aEnd, long aIdCourse, string aLogin, long aStart)
		{
			VHelperSQLite.VTableColumnCollection columns = new VHelperSQLite.VTableColumnCollection();
			columns.Add("Attempt", aAttempt);
			columns.Add("End", aEnd);
			columns.Add("ID_Course", aIdCourse);
			columns.Add("ID_Login", aLogin);
			columns.Add("Start", aStart);
			
			return VHelperSQLite.vmInsert("Users_Enrols", columns, "or replace");
		}

		public static long vmEdCohort(string aIdNumber, string aName)
		{
			VHelperSQLite.VTableColumnCollection columns = new VHelperSQLite.VTableColumnCollection();
			columns.Add("ID", aIdNumber);
			columns.Add("Name", aName);
			
			return VHelperSQLite.vmInsert("Cohort", columns, "or replace");
		}

		public static long vmEdUserCohort(string aIdNumber, string aLogin, string aState)
		{
			VHelperSQLite.VTableColumnCollection columns = new VHelperSQLite.VTableColumnCollection();
			columns.Add("ID_Cohort", aIdNumber);
			columns.Add("ID_Login", aLogin);
			columns.Add("state_sync", aState);
			
			return VHelperSQLite.vmInsert("Users_Cohorts", columns, "or replace");
		}

		/// <summary>
		/// Writes the cohort row first and then the login's link to it; only the link insert's
		/// result is returned, and the cohort insert's result is discarded.
		/// </summary>
		public static long vmDoAddCohort(string aIdNumber, string aName, string aLogin, string aState)
		{
			vmEdCohort(aIdNumber, aName);
			return vmEdUserCohort(aIdNumber, aLogin, aState);
		}

		public static long vmDlUserEnrollsAll(string aLogin)
		{
			// Single quotes in the login are doubled so they stay inside the SQL literal; a null
			// login becomes an empty string, so the statement deletes rows whose ID_Login is
			// empty.
			string lSql= string.Format("DELETE FROM \"Users_Enrols\" WHERE \"ID_Login\" = '{0}'", (aLogin ?? string.Empty).Replace("'", "''"));
			return VHelperSQLite.vmExecuteNonQuery(lSql);
		}
	}
}
