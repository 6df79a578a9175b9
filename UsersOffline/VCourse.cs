using System;
using System.Linq;
using Helper;
using Moodle;
using Pathfinding.Serialization.JsonFx;

namespace UsersOffline
{
	/// <summary>
	/// Description of Course.
	/// </summary>
	public class VCourse
	{
		private string m_IDNumber;

		/// попытки прохождения курса
		private System.Collections.Generic.List<VCourseOneAttempt> m_attempts;

		public string vpIDNumber { get { return m_IDNumber; } set { m_IDNumber = value; } }
		public System.Collections.Generic.List<VCourseOneAttempt> vpAttempts { get { return m_attempts; } set { m_attempts = value; } }

		/// <summary>
		/// создает аттемпт в локальном хранилище на устройст, если попытка с данным номером имеется то возвращает ее
		/// структура хранения в файловой системе, в памяти и при работе с курсом учитывается
		/// при запуске курса пользоватль сам запускает операцию инкреметирования попытки (когда умер предыдущий бук или 
		/// 		все бууки пройдены)
		/// </summary>
		/// <param name="user">пользователь класс VApplication.cs</param>
		/// <param name="course">класс курс реторнутый из ката</param>
		/// <returns></returns>
		public VCourseOneAttempt vmCreateNewAttempt(VUser user, VMoodleCourse course)
		{
			if (m_attempts == null)
				m_attempts = new System.Collections.Generic.List<VCourseOneAttempt>();

			long lvAttempt = vmGetMoodleAttemptCount();
			long lvCAttempt = vmGetCountAttempt();

			// The attempt number is the larger of the last attempt's ID and the last non-negative
			// vpUserCourse attempt ID; with no attempts the first is 1 and the second -1, so a
			// fresh course starts at attempt 1.
			if (lvAttempt < lvCAttempt)
				lvAttempt = lvCAttempt;

			// проверяем нет ли аттемпта с таким номером id в основном хранилище
			VCourseOneAttempt lvExistingAttempt = m_attempts.Find(x => x.vpAttemptID == lvAttempt);
			// An existing attempt with that number is returned as is, so calling this twice never
			// adds a duplicate or reloads its storage.
			if (lvExistingAttempt != null)
				return lvExistingAttempt;

			VCourseOneAttempt lvNewAttempt = new VCourseOneAttempt();
			lvNewAttempt.vpAttemptID = lvAttempt;
			lvNewAttempt.vpRoot = this;

			VUserCourse uc = new VUserCourse();
			uc.vmLoadOrUpdateStorageStructure(course, user.vpName, user.vpToken, lvNewAttempt.vpAttemptID);
			lvNewAttempt.vpUserCourse = uc;

			// плюсуем аттемпт в список аттемптов
			m_attempts.Add(lvNewAttempt);
			return lvNewAttempt;
		}
		/// <summary>
		/// создает аттемпт в локальном хранилище на устройст, если попытка с данным номером имеется то перезаписывает ее
		/// </summary>
		/// <param name="userName">пользователь имя</param>
		/// <param name="userToken">токен</param>
		/// <returns></returns>
		public VCourseOneAttempt vmIncrementAttempt(string userName, string userToken)
		{
			// выбираем последнюю попытку
			VCourseOneAttempt lvCurCourseAttempt = vmGetLastAttempt();

			// The course structure is read from the cached course file, so that file must already
			// exist for this course ID.
			string json = System.IO.File.ReadAllText(VHelperPath.vmGetCacheCoursesFileIDPath(m_IDNumber));
			VMoodleCourse lvMoodleCourse = JsonReader.Deserialize<VMoodleCourse>(json);

			VCourseOneAttempt lvNewAttempt = new VCourseOneAttempt();
			// The new number is one above the last attempt in list order, not the highest ID; with
			// an empty list vmGetLastAttempt returns null and this line throws.
			lvNewAttempt.vpAttemptID = lvCurCourseAttempt.vpAttemptID + 1;
			lvNewAttempt.vpRoot = this;

			lvNewAttempt.vpUserCourse = new VUserCourse();
			lvNewAttempt.vpUserCourse.vmLoadOrUpdateStorageStructure(lvMoodleCourse, userName, userToken, lvNewAttempt.vpAttemptID);

			// плюсуем аттемпт в список аттемптов
			m_attempts.Add(lvNewAttempt);

			return lvNewAttempt;
		}

		/// <summary>
		/// Unlike the overload taking a VMoodleCourse, this one does not check for an existing
		/// attempt with the same number, so a repeated number adds a second entry.
		/// </summary>
		public VCourseOneAttempt vmCreateNewAttempt(string userName, string userToken, long numberAttempt)
		{
			// выбираем последнюю попытку
			VCourseOneAttempt lvCurCourseAttempt = vmGetLastAttempt();

			// берем структуру курса с кэш
			string json = System.IO.File.ReadAllText(VHelperPath.vmGetCacheCoursesFileIDPath(m_IDNumber));
			VMoodleCourse lvMoodleCourse = JsonReader.Deserialize<VMoodleCourse>(json);

			VCourseOneAttempt lvNewAttempt = new VCourseOneAttempt();
			lvNewAttempt.vpAttemptID = numberAttempt;
			lvNewAttempt.vpRoot = this;

			lvNewAttempt.vpUserCourse = new VUserCourse();

			lvNewAttempt.vpUserCourse.vmLoadOrUpdateStorageStructure(lvMoodleCourse, userName, userToken, lvNewAttempt.vpAttemptID);

			// плюсуем аттемпт в список аттемптов
			m_attempts.Add(lvNewAttempt);

			return lvNewAttempt;
		}

		public VCourseOneAttempt vmGetLastAttempt()
		{
			if (m_attempts.Count == 0)
				return null;

			// Last means last added, which is only the highest ID when attempts were appended in
			// increasing order; vmGetLastAttemptNew picks by maximum ID instead.
			return m_attempts.Last();
		}



		public VCourseOneAttempt vmGetLastAttemptNew()
		{
			if (m_attempts.Count == 0)
				return null;
			
			// берем максимальный
			long lvMaxAttempt = m_attempts.Max(i => i.vpAttemptID);

			// выбираем последнюю попытку
			VCourseOneAttempt lvCOA = m_attempts.First(x => x.vpAttemptID == lvMaxAttempt);

			return lvCOA;
		}

		/// <summary>
		/// смотрит какой счетчик попыток в сохраненках, для совместимости лучше согласовать данные с нетом
		/// </summary>
		/// <returns></returns>
		public long vmGetCountAttempt()
		{
			// Stays -1 when no attempt has a non-negative ID; the last qualifying attempt in list
			// order wins, not the largest.
			long lvCAttempt = -1;
			foreach (VCourseOneAttempt lvCourseAttempt in m_attempts)
			{
				if (lvCourseAttempt.vpUserCourse.vpAttemptID > -1)
					lvCAttempt = lvCourseAttempt.vpUserCourse.vpAttemptID;
			}

			return lvCAttempt;
		}

		/// <summary>
		/// определяет а закончен ли для данного курса и попытки все биалеты
		/// </summary>
		/// <returns></returns>
		public bool vmAttemptIsComplete()
		{
			VCourseOneAttempt lvLastAttempt = vmGetLastAttempt();
			bool lvAttemptIsComplete = true;
			// A missing sco list counts as complete; otherwise every activity needs a status of
			// "passed" or "completed". With no attempts the line throws.
			if(lvLastAttempt.vpUserCourse.vpMoodleCourse.scos != null)
			foreach (VMoodleSco lvSCO in lvLastAttempt.vpUserCourse.vpMoodleCourse.scos)
			{
			    if (lvSCO.cmiParam == null || string.IsNullOrEmpty(lvSCO.cmiParam.Core_lesson_status) || (lvSCO.cmiParam.Core_lesson_status != "passed" && lvSCO.cmiParam.Core_lesson_status != "completed"))
				{
					lvAttemptIsComplete = false;
					break;
				}
			}
			return lvAttemptIsComplete;
		}

		/// <summary>
		/// узнает какой наивысший счет среди попыток по данной активности 
		/// </summary>
		public int vmGetMaxScoreByActivity(long activityID)
		{
			int HScore = 0;

			// бежим по попыткам
			foreach (VCourseOneAttempt lvAttempt in vpAttempts)
			{
				var lvMoodleSco = lvAttempt.vpUserCourse.vpMoodleCourse.scos.Find(x =>x.id == activityID);

				// если счета нет пропускаем - в отличии от последней попытки
				if (lvMoodleSco != null && lvMoodleSco.cmiParam != null && lvMoodleSco.cmiParam.Vms_absolute_score.HasValue && lvMoodleSco.cmiParam.Vms_absolute_score.Value > HScore)
					HScore = lvMoodleSco.cmiParam.Vms_absolute_score.Value;
			}

			return HScore;
		}

		/// <summary>
		/// узнает счет на последней попытке
		/// </summary>
		public int vmGetScoreLastAttemptByActivity(long activityID)
		{
			int HScore = 0;

			// берем последнюю попытку
			VCourseOneAttempt lvAttempt = vmGetLastAttempt();

			var lvMoodleSco = lvAttempt.vpUserCourse.vpMoodleCourse.scos.Find(x => x.id == activityID);
			
			if (lvMoodleSco != null && lvMoodleSco.cmiParam != null && lvMoodleSco.cmiParam.Vms_absolute_score.HasValue && lvMoodleSco.cmiParam.Vms_absolute_score.Value > HScore)
				HScore = lvMoodleSco.cmiParam.Vms_absolute_score.Value;

			return HScore;
		}

		/// <summary>
		/// отдает VUserCourse с наивысшим счетом
		/// </summary>
		public VUserCourse vmGetUserCourseByMaxScore()
		{
			VUserCourse HUserCourse = null;
			int HScore = 0;
	
			foreach(VCourseOneAttempt lvAttempt in vpAttempts)
			{
				if (lvAttempt.vpUserCourse.vpMoodleCourse.scos == null)
					continue;

				int lvTScore = 0;
				foreach (VMoodleSco lvSCO in lvAttempt.vpUserCourse.vpMoodleCourse.scos)
					if (lvSCO.cmiParam != null && lvSCO.cmiParam.Vms_absolute_score.HasValue)
						lvTScore += lvSCO.cmiParam.Vms_absolute_score.Value;

				// Uses >= so that on equal totals the later attempt wins; with all totals 0 the
				// last attempt that has a sco list is returned, and null only when none has one.
				if (lvTScore >= HScore)
				{
					HScore = lvTScore;
					HUserCourse = lvAttempt.vpUserCourse;
				}
			}

			return HUserCourse;
		}

		/// <summary>
		/// снимает информацию о том что курс remediation этот параметр влияет на историю работы программы.
		/// </summary>
		/// <returns></returns>
		public bool vmIsRemediationMode()
		{
			// Any mode other than "assessment", including null, counts as remediation.
			if (vmGetModeCourse() == "assessment")
				return false;
			else
				return true;
		}

		/// <summary>
		/// Gets the new max by moodle.
		/// </summary>
		/// <returns>The new max by moodle.</returns>
		public long vmGetMoodleMaxAttempt()
		{
			// читаем присланный с htpp запроса 
			long lMAttempt = 0;

			lMAttempt = vmGetLastAttempt().vpUserCourse.vpMoodleCourse.maxAttempt;

			// Zero from the server means unlimited, stored as 10000; for example maxAttempt 0 is
			// reported as 10000 and 3 as 3.
			if (lMAttempt == 0)
				lMAttempt = 10000;

			return lMAttempt;
		}

		/// <summary>
		/// Gets the count attempt moodle.
		/// актуальню атемпту берем последнюю попытку в структуре курса
		/// </summary>
		/// <returns>The count attempt moodle.</returns>
		public long vmGetMoodleAttemptCount()
		{
			// актуальню атемпту берем последнюю попытку в структуре курса
			VCourseOneAttempt lvActualAttempt = vmGetLastAttempt();

			// With no attempts the count is 1, which makes vmCreateNewAttempt start at attempt 1.
			if (lvActualAttempt == null)
				return 1;

			return lvActualAttempt.vpAttemptID;
		}

		/// <summary>
		/// Gets the course description by IDNumber.
		/// </summary>
		/// <returns>The course description by IDNumber.</returns>
		/// <param name="IDNumber">I.</param>
		public VCourseDescription vmGetCourseDescriptionByIDNumber(string IDNumber)
		{
			// The IDNumber argument is not used; the description always comes from the last
			// attempt.
			return vmGetLastAttempt().vpUserCourse.vpMoodleCourse.courseDescription;
		}

		/// <summary>
		/// проверяет не измогло ли запуститься старое расписание, подгружает из локального хранилища последнюю версию курса, 
		/// </summary>
		/// <returns><c>true</c>, if course enrol was checked, <c>false</c> otherwise.</returns>
		/// <param name="IDNumber">I.</param>
		/// <param name="checkWhenCourseIDNotFound">If set to <c>true</c> check when course I.</param>
		public bool vmCheckCourseEnrol(string IDNumber, bool checkWhenCourseIDNotFound)
		{
			// если не найден курс вернем true сообщая что, курс можно открыть
			bool access = false;				
			DateTime curTime = DateTime.Now.ToUniversalTime();
			VCourseDescription description = vmGetCourseDescriptionByIDNumber(IDNumber);
			if(description == null || description.enrols == null){
				// With no description or enrol list this returns false when
				// checkWhenCourseIDNotFound is true and true otherwise.
				return checkWhenCourseIDNotFound ? !checkWhenCourseIDNotFound: true;
			}

			foreach (VEnrol enrol in description.enrols)
			{
				DateTime start = VHelper.vmFromLongTime(enrol.start);
				DateTime end;
				// An end of 0 means no end date and is replaced by a far-future date.
				if(enrol.end == 0){
					end = new DateTime(2100, 1, 1);
				}else{
					end = VHelper.vmFromLongTime(enrol.end);
				}
				start = start.Date;
				end = end.Date;
				// Only calendar dates are compared, start inclusive and end exclusive; for example
				// an enrol from the 1st to the 5th grants access on the 1st to the 4th. The
				// current time is in UTC while the stored times are converted by
				// VHelper.vmFromLongTime.
				if (curTime.Date >= start.Date && curTime.Date < end.Date)
				{
					access = true;
					break;
				}
			}

			return access;
		}

		/// <summary>
		/// Enrolls the course.
		/// </summary>
		public void vmEnrollCourse()
		{
			if (vmGetLastAttempt().vpUserCourse.vpMoodleCourse.courseDescription.enrols == null)
				vmGetLastAttempt().vpUserCourse.vpMoodleCourse.courseDescription.enrols = new System.Collections.Generic.List<VEnrol>();
			// The added enrol has start 0 and end 0, which vmCheckCourseEnrol treats as open-ended
			// from the zero time, and is marked NotSync.
			vmGetLastAttempt().vpUserCourse.vpMoodleCourse.courseDescription.enrols.Add(new VEnrol() { end = 0, start = 0, state = VEnumSyncState.NotSync});
		}

		public void vmUpdateActivitiesParameters(VUser user, VActivitiesJSON activities)
		{
			System.Collections.Generic.Dictionary<string, string> skinDictionary = JsonReader.Deserialize<System.Collections.Generic.Dictionary<string, string>>(activities.skin); 
			if (skinDictionary.ContainsKey("html"))
				vmGetLastAttempt().vpUserCourse.vpMoodleCourse.html = skinDictionary["html"]; 
			if (skinDictionary.ContainsKey("localization"))
				vmGetLastAttempt().vpUserCourse.vpMoodleCourse.localization = skinDictionary["localization"];
			if (skinDictionary.ContainsKey("action"))  
				vmGetLastAttempt().vpUserCourse.vpMoodleCourse.action = skinDictionary["action"]; 
			if (skinDictionary.ContainsKey("skin"))  
				vmGetLastAttempt().vpUserCourse.vpMoodleCourse.CSS = skinDictionary["skin"];
			// int.Parse throws on non-numeric text.
			if (!string.IsNullOrEmpty(activities.max_attempts))  
				vmGetLastAttempt().vpUserCourse.vpMoodleCourse.maxAttempt = int.Parse(activities.max_attempts);
			// бесконечное число попыток
			if (vmGetLastAttempt().vpUserCourse.vpMoodleCourse.maxAttempt == 0)
				vmGetLastAttempt().vpUserCourse.vpMoodleCourse.maxAttempt = 10000;

			foreach (VSCOJSON sco in activities.scos)
			{ 
				if (vmGetLastAttempt().vpUserCourse.vpMoodleCourse.scos != null)
				{
					var lvMoodleSco = vmGetLastAttempt().vpUserCourse.vpMoodleCourse.scos.Find(x => x.id == sco.id);

					if (lvMoodleSco != null)
					{
						lvMoodleSco.paramStr = sco.parameters;
						lvMoodleSco.propertiesStr = sco.properties;
						lvMoodleSco.idnumber = sco.idnumber;
						lvMoodleSco.vmParseParamsSCO();
					} else
					{
						VMoodleSco newSco = new VMoodleSco();
						newSco.paramStr = sco.parameters;
						newSco.propertiesStr = sco.properties;
						newSco.name = sco.name;
						newSco.id = sco.id;
						newSco.idnumber = sco.idnumber;
						newSco.vmParseParamsSCO();
						vmGetLastAttempt().vpUserCourse.vpMoodleCourse.scos.Add(newSco);
					}
				}
			}
		}


		/// <summary>
		/// обновляет структуру курса данными присланными с сервера после запроса getActivitiesForUser
		/// </summary>
		/// <returns>The activities.</returns>
		/// <param name="user">User.</param>
		/// <param name="activities">Activities.</param>
		public void vmUpdateActivities(VUser user, VActivitiesJSON activities)
		{
			System.Collections.Generic.Dictionary<string, string> skinDictionary = JsonReader.Deserialize<System.Collections.Generic.Dictionary<string, string>>(activities.skin); // {\"html\":\"skin.html\",\"CSS\":\"style.css\",\"localization\":\"localization.xml\",\"action\":\"action.js\"}

			if (skinDictionary.ContainsKey("html"))
				vmGetLastAttempt().vpUserCourse.vpMoodleCourse.html = skinDictionary["html"]; 
			if (skinDictionary.ContainsKey("localization"))
				vmGetLastAttempt().vpUserCourse.vpMoodleCourse.localization = skinDictionary["localization"];
			if (skinDictionary.ContainsKey("action"))  
				vmGetLastAttempt().vpUserCourse.vpMoodleCourse.action = skinDictionary["action"]; 
			if (skinDictionary.ContainsKey("skin"))  
				vmGetLastAttempt().vpUserCourse.vpMoodleCourse.CSS = skinDictionary["skin"];
			if (!string.IsNullOrEmpty(activities.max_attempts))  
				vmGetLastAttempt().vpUserCourse.vpMoodleCourse.maxAttempt = int.Parse(activities.max_attempts);
			// бесконечное число попыток
			if (vmGetLastAttempt().vpUserCourse.vpMoodleCourse.maxAttempt == 0)
				vmGetLastAttempt().vpUserCourse.vpMoodleCourse.maxAttempt = 10000;
			// The sco list is replaced, so scores and statuses stored in the previous list for
			// this attempt are dropped before vmUpdateStructure runs.
			System.Collections.Generic.List<VMoodleSco> list = new System.Collections.Generic.List<VMoodleSco>();
			vmGetLastAttempt().vpUserCourse.vpMoodleCourse.scos = list;

			foreach (VSCOJSON sco in activities.scos)
			{
				VMoodleSco msco = new VMoodleSco();
				msco.paramStr = sco.parameters;
				msco.propertiesStr = sco.properties;
				msco.name = sco.name;
				msco.id = sco.id;
				msco.idnumber = sco.idnumber;
				msco.vmParseParamsSCO();
				list.Add(msco);
			}
			vmGetLastAttempt().vmUpdateStructure(user, vmGetLastAttempt().vpUserCourse.vpMoodleCourse);
		}

		/// <summary>
		/// провренвает проставлен ли у vpUserCourse всех попыток ли флаг свормрованности к отсылке
		/// самостоятелрно не проставллет а только анализирует чтобы можно было вывести курс как завершенный 
		/// есть только 2 варика оба подоборны, у всех попыток флаг проставлен или все попытки исчерпаны
		/// </summary>
		/// <returns></returns>
		public bool vmCoursesIsUploaded()
		{
			// A course with no attempts is never reported as uploaded.
			if (vmGetLastAttempt() == null)
				return false;

			foreach (VCourseOneAttempt lvAttemptX in vpAttempts)
				if (lvAttemptX.vpUserCourse.vmGetIsUploaded() == false)
					return false;

			return true;
		}

		/// <summary>
		/// Returns the name of the type | course .
		/// из последней попытки даем название курса
		/// </summary>
		/// <returns>The type title.</returns>
		public string vmGetModeCourse()
		{
			return vmGetLastAttempt().vpUserCourse.vpMoodleCourse.courseMode;
		}

		/// <summary>
		/// обновляет в данном курсе все попуытки где масимальное количество попыток указано  
		/// не создает ни какие попытки только обновляет счета по активностям и указанные
		/// номера попыток должны быть созданы заранее и указаны в файлике в с кэш данными
		/// </summary>
		/// <param name="user">User.</param>
		/// <param name="scores">Scores.</param>
		public VCourseOneAttempt vmUpdateActivitiesScore(VUser user, System.Collections.Generic.List<VActivitiesScoreJSON> scores)
		{
			VCourseOneAttempt lLastUC = null;
			foreach (VActivitiesScoreJSON lvScore in scores)
                {
                // у нас пишутся только попытки указанные в присланных с сервера данных
				VCourseOneAttempt lUC = vpAttempts.Find(x => x.vpAttemptID == lvScore.attempt);

				if (lUC == null)
						{
						// попытки нет создаем ее и маркируем как закончную к отсылке
						lUC = vmCreateNewAttempt(user.vpName, user.vpToken, lvScore.attempt);
						// Attempts created here are marked as uploaded, which lets the status
						// below be written into them.
						lUC.vpUserCourse.vmSetIsUploaded();  // сервер не присвал попытку в связи с числом попыток, мы не можем сохранить данные на устройстве
						}

				VMoodleCourse lMC = lUC.vpUserCourse.vpMoodleCourse;
				VMoodleSco lMS = lMC.scos.Find(x => x.id == lvScore.id);
					if (lMS != null)
					{
						VCMIParams lMSCP = lMS.vmGetOrCreateCMIParams();

					int MaxScore = (!lMSCP.Vms_absolute_score.HasValue ? 0 : lMSCP.Vms_absolute_score.Value);
					// A score is only raised, never lowered; for example stored 70 and received 60
					// keeps 70.
					if (lvScore.score.HasValue && lvScore.score.Value > MaxScore)
						lMSCP.Vms_absolute_score = lvScore.score.Value;
					
					// показываем что попытка не закрыта на отсылку 
					if (lUC.vpUserCourse.vmGetIsUploaded() == false)
						{
						// For attempts not yet marked uploaded, only the score is merged and the
						// local lesson status is kept.
						continue;
						}

					lMSCP.Core_lesson_status = lvScore.status;
					}
                }

			// Every attempt is saved, not only the ones the scores touched.
			foreach (VCourseOneAttempt Attempt in vpAttempts)
            {
				lLastUC = Attempt;
				lLastUC.vmSave();
            }

			return vmGetLastAttempt();
		}

	}

	public class VCourseOneAttempt
	{
		// id попытки
		private long m_attemptID;

		private VUserCourse m_userCourse;

		private VCourse m_root;

		public VCourse vpRoot { get { return m_root; } set { m_root = value; } }
		public long vpAttemptID { get { return m_attemptID; } set { m_attemptID = value; } }
		public VUserCourse vpUserCourse { get { return m_userCourse; } set { m_userCourse = value; } }

		/// <summary>
		/// проверяет все лм по ней все ли блеты пройдены
		/// </summary>
		/// <returns></returns>
		public bool vmAttemptIsComplete()
		{
			bool lvAttemptIsComplete = true;
			if (vpUserCourse.vpMoodleCourse.scos != null)
				foreach (VMoodleSco lvSCO in vpUserCourse.vpMoodleCourse.scos)
				{
				    if (lvSCO.cmiParam == null || string.IsNullOrEmpty(lvSCO.cmiParam.Core_lesson_status) || (lvSCO.cmiParam.Core_lesson_status != "passed" && lvSCO.cmiParam.Core_lesson_status != "completed"))
					{
						lvAttemptIsComplete = false;
						break;
					}
				}

			return lvAttemptIsComplete;
		}

		/// <summary>
		/// Should be called when structure is changed and should be saved
		/// </summary>
		public void vmSave()
		{
			// подготваливаем файл информации скорм
			string userCourseIDDirectory = VHelperPath.vmGetAttemptDirectoryPath(m_userCourse.vpUserName, m_userCourse.vpIDNumber, m_attemptID);
			System.IO.DirectoryInfo lvDir = System.IO.Directory.CreateDirectory(userCourseIDDirectory);

			// записываем файл
			string lvJson = JsonWriter.Serialize(m_userCourse.vpMoodleCourse);
			// The attempt directory path is joined by plain concatenation, so it must end with a
			// separator.
			System.IO.File.WriteAllText(userCourseIDDirectory + "structure.json", lvJson);
		}


		public void vmUpdateStructure(VUser user, VMoodleCourse course)
		{
			vpUserCourse.vmUpdateStorageStructure(course, user.vpName, user.vpToken, vpAttemptID);
		}
	}
}
