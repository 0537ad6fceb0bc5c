/*
 * Represents one internal message with sender, recipient, read and deleted flags, an optional
 * linked patient, and a flag for whether it sits in that patient's history.
 */
using System;

namespace WelleVia.DataObjects
{
    public class Intramail
    {
		public int Id { get; set; }
		public string Message { get; set; }
		public string Sender { get; set; }
		public string Recipient { get; set; }
		public string Subject { get; set; }
		public DateTime? CreationTime { get; set; }
		public bool Read { get; set; }
		public int? LinkedPatientId { get; set; }
		public bool InPatientHistory { get; set; }
		public bool Deleted { get; set; }
	}
}
