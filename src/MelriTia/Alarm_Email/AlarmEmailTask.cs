/*
 * Sends the emails for one alarm rule. It walks its own list of pending alarms in ascending Id
 * order and awaits each send before starting the next. For each alarm it loads the rule and looks
 * up the alarm's system. It sends only when the rule allows that alarm and yields recipients for
 * that system. A failure is logged to the database and does not stop the loop. Equality and
 * hashing use RuleId alone, matching the manager's dictionary key.
 */
using Reliable.BusinessDomains.Users;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.AlarmNotification;
using RCWebViewDBLibrary.Models.Smtp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MelriTia.Alarm_Email
{
	public class AlarmEmailTask
	{
		private readonly IUserInfoFactory userInfoFactory;

		private CancellationToken abort;
		private Task emailTask;
		private List<EmailAlarm> alarmsToEmail;

		public AlarmEmailTask(IUserInfoFactory userInfoFactory, int ruleId, CancellationToken abort, List<EmailAlarm> alarmsToEmail)
		{
			this.userInfoFactory = userInfoFactory;
			this.emailTask = null;
			this.abort = abort;
			this.RuleId = ruleId;
			// Copies the caller's list into a new list, so this task's ordering and iteration do
			// not depend on the manager's list.
			this.alarmsToEmail = alarmsToEmail.ToList();
		}

		/// <summary>
		/// False before Init is called and again once the send loop completes.
		/// </summary>
		public bool AlarmEmailTaskRunning => emailTask != null && !emailTask.IsCompleted;

		public Task EmailTask => emailTask;

		public int RuleId { get; set; }

		public bool Equals(AlarmEmailTask task)
		{
			return task != null && this.RuleId == task.RuleId;
		}

		public override bool Equals(System.Object obj)
		{
			return this.Equals(obj as AlarmEmailTask);
		}
		public override int GetHashCode()
		{
			return this.RuleId;
		}

		public async Task Init()
		{
			// The task is stored before it is awaited, so AlarmEmailTaskRunning and EmailTask can
			// see it while it runs.
			emailTask = SendEmails();
			await emailTask;
		}

		private async Task SendAlarmEmails(EmailAlarm alarm)
		{
			try
			{
				// The rule is reloaded for every alarm.
				AlarmNotificationItem rule = GeneralDBAccessor.GetAlarmRule(userInfoFactory, RuleId);
				int alarmHistoryId = alarm.AlarmHistoryId;
				int systemId = GeneralDBAccessor.GetSystemIdFromAlarm(alarmHistoryId);
				string recipients = rule.GetRecipients(systemId);
				if (rule.CanEmailAlarm(alarmHistoryId) && !string.IsNullOrEmpty(recipients))
				{
					AlarmEmail mail = new AlarmEmail(alarm, RuleId);
					SmtpMailer smtpMailer = new SmtpMailer(mail.SiteId);
					await smtpMailer.SendEmail2Async(recipients, mail.EmailSubject, mail.EmailBody);
				}
			}
			catch (Exception ex)
			{
				// Catching here lets the loop in SendEmails continue with the next alarm.
				GeneralDBAccessor.InsertException(ex);
			}
		}

		private async Task SendEmails()
		{
			try
			{
				var alarms = alarmsToEmail.OrderBy(e => e.Id);
				foreach (EmailAlarm alarm in alarms)
				{
					await SendAlarmEmails(alarm);
				}
			}
			catch (Exception ex)
			{
				GeneralDBAccessor.InsertException(ex);
			}
		}
	}
}
