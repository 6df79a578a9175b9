/*
 * Ties one attempt of one course to its on-disk storage for a user. vmLoadOrUpdateStorageStructure
 * with a course argument must run first: it stores the course, ID number, user name and attempt
 * ID, creates the course, attempt and per-SCO folders, and writes structure.json only when none
 * exists yet. vmUpdateStorageStructure and the short overload rely on that stored state. Upload
 * and drop flags live on the course object itself.
 */
namespace UsersOffline
{
    using System;
    using System.Linq;
    using Moodle;
    using Helper;
    using System.IO;
    using Pathfinding.Serialization.JsonFx;

    public class VUserCourse
    {
        private VEnumCourseState m_state = VEnumCourseState.Wait;
        private Moodle.VMoodleCourse m_moodleCourse;
        private long m_attemptID;

        /// <summary>
        /// Derives the cohort type from the course's cohort names, comparing each one
        /// case-insensitively with each enum value's string. Having both Demo and Practice cohorts
        /// returns DemoPractice before anything else. Otherwise the first enum value in declaration
        /// order that names a cohort wins, and no cohorts or no match gives Regular.
        /// </summary>
        public VEnumCohort vpType
        {
            get
            {
                foreach (VEnumCohort iCourseType in Enum.GetValues(typeof(VEnumCohort)).Cast<VEnumCohort>())
                {
                    if (m_moodleCourse.cohorts != null)
                    {
                        if (m_moodleCourse.cohorts.Exists(x => String.Compare(x.name, VEnumCohort.Demo.ToStringValue(), true) == 0))
                        {
                             if (m_moodleCourse.cohorts.Exists(x => String.Compare(x.name, VEnumCohort.Practice.ToStringValue(), true) == 0))
                             return VEnumCohort.DemoPractice;
                        }

                        if (m_moodleCourse.cohorts.Exists(x => String.Compare(x.name, iCourseType.ToStringValue(), true) == 0))
                        return iCourseType;
                    }

                }

                return VEnumCohort.Regular;

            }
        }

        public VEnumCourseState vpState
        {
            get
            {
                return m_state;
            }
            set
            {
                m_state = value;
            }
        }
        /// <summary>
        /// Filled from the course by vmLoadOrUpdateStorageStructure and exposed through vpIDNumber.
        /// </summary>
        public string m_IDNumber;

        public string vpIDNumber
        {
            get
            {
                return m_IDNumber;
            }
        }

        string m_userName;

        public string vpUserName
        {
            get => m_userName;
            set => m_userName = value;
        }

        public Moodle.VMoodleCourse vpMoodleCourse
        {
            get
            {
                return m_moodleCourse;
            }
        }

        public long vpAttemptID
        {
            get
            {
                return m_attemptID;
            }
            set
            {
                m_attemptID = value;
            }
        }

        public VUserCourse()
        {

        }

        /// <summary>
        /// This method and the upload flag methods below change only the in-memory course; none of
        /// them saves it.
        /// </summary>
        public void vmUnEnrolCourse()
        {
            vpMoodleCourse.isDrop = true;
        }

        public void vmSetIsUploaded()
        {
            vpMoodleCourse.isUpload = true;
        }
        public void vmSetIsNotUploaded()
        {
            vpMoodleCourse.isUpload = false;
        }
        public bool vmGetIsUploaded()
        {
            return vpMoodleCourse.isUpload;
        }
        /// <summary>
        /// Reuses the course stored by an earlier call of the other overload. If none was stored,
        /// reading its IDNumber throws a NullReferenceException.
        /// </summary>
        public void vmLoadOrUpdateStorageStructure(string userName, string userToken, long attempt)
        {
             vmLoadOrUpdateStorageStructure(m_moodleCourse, userName, userToken, attempt);

        }

        /// <summary>
        /// Merges the SCOs of moodleCourse into the stored course. An SCO with a matching id gets
        /// the new name, paramStr and propertiesStr and is parsed again, and an unknown SCO is
        /// added. The SCO data and folder paths use the stored ID number and attempt ID, not the
        /// attempt argument.
        /// </summary>
        public void vmUpdateStorageStructure(VMoodleCourse moodleCourse, string userName, string userToken, long attempt)
        {
            foreach (var lvMoodleSCO in moodleCourse.scos)
            {
                lvMoodleSCO.scoStructure.user = userName;
                lvMoodleSCO.scoStructure.IDNumber = m_IDNumber;
                lvMoodleSCO.scoStructure.sco = lvMoodleSCO.id;
                lvMoodleSCO.scoStructure.attempt = m_attemptID;

                lvMoodleSCO.vmParseParamsSCO();

                // Генерируем данные для вызова CMI клинета

                string lvAttemptDirectoryPath = VHelperPath.vmGetAttemptDirectoryPath(userName, m_IDNumber, m_attemptID);
                string lvPath = string.Format("{0}{1}", lvAttemptDirectoryPath, lvMoodleSCO.id);
                Directory.CreateDirectory(lvPath);

                // Обновление существующих SCO
                VMoodleSco foundSCO = m_moodleCourse.scos.Find(x => x.id == lvMoodleSCO.id);
                if (foundSCO != null)
                {
                    // имя кнопки могло измениться
                    foundSCO.name = lvMoodleSCO.name;
                    // Обновление параметров
                    foundSCO.paramStr = lvMoodleSCO.paramStr;
                    foundSCO.propertiesStr = lvMoodleSCO.propertiesStr;
                    // После перезаписи обновляем данные разобранных параметров
                    foundSCO.vmParseParamsSCO();
                }
                else
                {
                    // The added SCO already carries the scoStructure values stamped above.
                    vpMoodleCourse.scos.Add(lvMoodleSCO);
                }
            }
        }

        public void vmLoadOrUpdateStorageStructure(VMoodleCourse moodleCourse, string userName, string userToken, long attempt)
        {
            m_moodleCourse = moodleCourse;
            m_IDNumber = moodleCourse.IDNumber;

            vpUserName = userName;
            m_attemptID = attempt;

            string lvCourseDirectoryPath = VHelperPath.vmGetUserCourseDirectoryPath(userName, m_IDNumber);
            DirectoryInfo lvDirectoryInfoCourses = Directory.CreateDirectory(lvCourseDirectoryPath);

            string lvAttemptDirectoryPath = VHelperPath.vmGetAttemptDirectoryPath(userName, m_IDNumber, m_attemptID);
            DirectoryInfo lvDirectoryInfoAttempt = Directory.CreateDirectory(lvAttemptDirectoryPath);

            // jsonFIle
            if (!File.Exists( lvAttemptDirectoryPath + "structure.json"))
            {
                moodleCourse.attempts = m_attemptID;
                moodleCourse.token = userToken;
                moodleCourse.isUpload = false;
                string lvNCString = JsonWriter.Serialize(moodleCourse);
                File.WriteAllText(lvAttemptDirectoryPath + "structure.json", lvNCString);
            }

            // Each SCO gets the user, course, SCO id and attempt stamped, has its parameters
            // parsed, and gets a folder under the attempt folder; Directory.CreateDirectory does
            // nothing when the folder already exists.
            if (m_moodleCourse.scos != null)
            {
                foreach (var lvMoodleSCO in m_moodleCourse.scos)
            {
                lvMoodleSCO.scoStructure.user = userName;
                lvMoodleSCO.scoStructure.IDNumber = m_IDNumber;
                lvMoodleSCO.scoStructure.sco = lvMoodleSCO.id;
                lvMoodleSCO.scoStructure.attempt = m_attemptID;

                lvMoodleSCO.vmParseParamsSCO();

                // Генерируем данные для вызова CMI клинета

                string lvPath = string.Format("{0}{1}", lvDirectoryInfoAttempt.FullName, lvMoodleSCO.id);
                Directory.CreateDirectory(lvPath);

            }
            }
        }
    }
}
