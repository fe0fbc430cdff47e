/*
 * Once a minute, a timer reads every alarm rule id and the alarms waiting to be emailed from the
 * database. When no earlier batch is still running, it builds one AlarmEmailTask per rule, each
 * with its own copy of the alarm list and the shared cancellation token. OnTimer switches the
 * timer off while it works so ticks cannot overlap, and it prunes finished tasks under a lock on
 * the dictionary. Close cancels the token, stops the timer and blocks until the tasks still
 * running finish.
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
using System.Timers;
using Timer = System.Timers.Timer;

namespace MelriTia.Alarm_Email
{
	public class AlarmEmailManager
	{
		private readonly IUserInfoFactory userInfoFactory;
		private readonly Timer checkAlarmsTimer;

		private CancellationTokenSource abort;
		private Dictionary<int, AlarmEmailTask> alarmEmailTasks;

		public AlarmEmailManager(IUserInfoFactory userInfoFactory)
		{
			this.userInfoFactory = userInfoFactory;
			abort = new CancellationTokenSource();
			alarmEmailTasks = new Dictionary<int, AlarmEmailTask>();
			// 60000 ms is 60 seconds.
			checkAlarmsTimer = new Timer(60000); // Looking for Alarms every Minute
			checkAlarmsTimer.Elapsed += OnTimer;
			checkAlarmsTimer.Start();
		}

		public Dictionary<int, AlarmEmailTask> AlarmEmailTasks => alarmEmailTasks;

		public void Close()
		{
			abort.Cancel();
			checkAlarmsTimer.Stop();

			if (alarmEmailTasks.Count > 0)
			{
				List<Task> tasks = new List<Task>();
				lock (alarmEmailTasks)
				{
					// Only unfinished tasks are collected; completed ones need no waiting.
					foreach (var item in alarmEmailTasks.Where(al => al.Value.AlarmEmailTaskRunning))
					{
						tasks.Add(item.Value.EmailTask);
					}
				}
				Task.WaitAll(tasks.ToArray());
			}
			abort.Dispose();
		}

		public async void OnTimer(Object sender, ElapsedEventArgs args)
		{
			// Skips a tick that was already queued before the timer was disabled.
			if (checkAlarmsTimer.Enabled)
			{
				checkAlarmsTimer.Enabled = false;
				try
				{
					lock (alarmEmailTasks)
					{
						foreach (var aet in alarmEmailTasks.Where(al => !al.Value.AlarmEmailTaskRunning).ToList())
						{
							alarmEmailTasks.Remove(aet.Key);
						}
					}
					// A new batch starts only when every earlier task has finished and been pruned
					// above.
					if (alarmEmailTasks.Count == 0)
					{
						List<int> ruleIds = GeneralDBAccessor.GetAllAlarmRuleIds();
						List<EmailAlarm> alarmsToEmail = GeneralDBAccessor.GetAlarmsToEmail();
						foreach (var ruleId in ruleIds)
						{
							AlarmEmailTask alarmEmailTask = new AlarmEmailTask(userInfoFactory, ruleId, abort.Token, alarmsToEmail);
							lock (alarmEmailTasks)
							{
								alarmEmailTasks.Add(alarmEmailTask.RuleId, alarmEmailTask);
							}
							// Awaiting Init runs the rules one after another: the next rule's
							// emails start only when this rule's emails are done.
							await alarmEmailTask.Init();
						}
					}

				}
				catch (Exception ex)
				{
					GeneralDBAccessor.InsertException(ex);
				}
				// Re-enables polling unless Close has requested cancellation.
				checkAlarmsTimer.Enabled = !abort.IsCancellationRequested;
			}
		}
	}
}
