/*
 * Runs a background loop that retries outgoing emails held in a static list shared by every
 * instance. Each pass removes the first email whose retry time has come and sends it outside the
 * lock. If no email is due, the loop waits on a shared signal until the earliest retry time,
 * bounded to between 5 ms and one hour. Enqueue and RemoveItem change the list under the same lock
 * and set the signal, so the loop recalculates its wait at once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using aka;
using FileWatch;
using Utils;
using Seldevel.Alerts.Actions;

namespace Annotations
{
	internal class EmailRetryQueue
	{
		public EmailRetryQueue()
		{
			this.Initiate();
		}

		private void Initiate()
		{
			// Every constructed instance starts another loop over the same static list and signal.
			Task.Factory.StartNew(async () =>
				{
					SendEmail sendMail;

					Logger.Log(Messages2.EmailQueueStarted());

					while (true)
					{
						sendMail = null;
						var nextSend = DateTime.MaxValue;

						lock (EmailList)
						{
							if (EmailList.Count > 0)
							{
								foreach (var email in EmailList)
								{
									// Takes the first due email in list order and keeps the
									// earliest retry time among the ones scanned before it.
									if (email._nextRetry <= Clock.Now)
									{
										sendMail = email;
										break;
									}
									else
									{
										if (nextSend > email._nextRetry)
										{
											nextSend = email._nextRetry;
										}
									}
								}

								if (sendMail != null) // Remove from list to send
								{
									EmailList.Remove(sendMail);
								}
							}
						}

						if (sendMail == null)
						{
							// Example: with the earliest retry 30 s away, the wait is 30 s. With
							// an empty list, nextSend stays DateTime.MaxValue and the wait is one
							// hour.
							var timeToWait = TimeSpan.FromHours(1);

							if (nextSend < Clock.Now + TimeSpan.FromMilliseconds(5))
							{
								timeToWait = TimeSpan.FromMilliseconds(5);
							}
							else if (nextSend < Clock.Now + timeToWait)
							{
								timeToWait = nextSend - Clock.Now;
							}

							if (timeToWait.TotalMilliseconds < 5)
							{
								timeToWait = TimeSpan.FromMilliseconds(5);
							}

							if (timeToWait.TotalHours > 1)
							{
								timeToWait = TimeSpan.FromHours(1);
							}

							EmailSignal.WaitOne(timeToWait);
							continue;
						}

						try
						{
							if (sendMail != null)
							{
								await sendMail.SendEmailAsync();
							}
						}
						catch (Exception ex)
						{
							while (ex is AggregateException && ex.InnerException != null)
							{
								ex = ex.InnerException;
							}

							// After a MailConfigurationException, the log entry has no retry
							// notice and the email is not put back in the list.
							var showAlertEvent = !(ex is MailConfigurationException);
							var alert = sendMail.Alert;
							alert?.WriteToAlertEventLog(sendMail, Messages2.Status() + ex.Message + 
								(showAlertEvent ? string.Format(Messages2.SendEmailID(), sendMail.RetrySeconds) : Messages2.Empty()));

							if (showAlertEvent)
							{
								sendMail._nextRetry = Clock.Now + TimeSpan.FromSeconds(sendMail.RetrySeconds);

								lock (EmailList) // Add to Queue to send
								{
									EmailList.Add(sendMail);
								}
							}
						}
					}
				}, TaskCreationOptions.LongRunning
			);
		}

		private static List<SendEmail> EmailList = new List<SendEmail>();
		/// <summary>
		/// Starts signaled, so the first wait returns at once.
		/// </summary>
		private static AutoResetEvent EmailSignal = new AutoResetEvent(true);

		internal void Enqueue(SendEmail email)
		{
			lock (EmailList) // Add to Queue to send
			{
				// An email already in the list is not added twice.
				if (EmailList.IndexOf(email) >= 0)
				{
					return;
				}

				EmailList.Add(email);
				EmailSignal.Set();
			}
		}

		internal void RemoveItem(SendEmail email)
		{
			lock (EmailList) // Remove from Queue to send
			{
				EmailList.Remove(email);
				EmailSignal.Set();
			}
		}
	}
}
