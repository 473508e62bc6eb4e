/*
 * Collects status messages from an operation and derives one overall outcome from them. Each
 * COperationResultMessage pairs a severity with an object id and a text. COperationResult is an
 * ordered collection of these, filled through addMessage or by appending another result's
 * messages. The outcome and its short text are recomputed on every read by scanning the messages.
 * No separate status is stored, so adding a message changes the result at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Welvidor.RevitCommonUtils
{
	public class COperationResultMessage
	{
		public enum MessageType
		{
			Info,
			Warning,
			Error
		};

		MessageType m_type;

		string m_objectId;

		string m_description;

		public COperationResultMessage(MessageType messageType, string objectId, string description)
		{
			type = messageType;
			this.objectId = objectId;
			this.description = description;
		}

		public MessageType type
		{
			get
			{
				MessageType r_ = m_type;
				return r_;
			}

			set
			{
				m_type = value;
			}
		}

		public string objectId
		{
			get
			{
				string r_ = m_objectId;
				return r_;
			}

			set
			{
				m_objectId = value;
			}
		}

		public string description
		{
			get
			{
				string r_ = m_description;
				return r_;
			}

			set
			{
				m_description = value;
			}
		}

		public bool isError
		{
			get
			{
				bool r_;

				if (type == MessageType.Error)
				{
					r_ = true;
				}
				else
				{
					r_ = false;
				}

				return r_;
			}
		}

		public bool isWarning
		{
			get
			{
				bool r_;

				if (type == MessageType.Warning)
				{
					r_ = true;
				}
				else
				{
					r_ = false;
				}

				return r_;
			}
		}

		/// <summary>
		/// Any type other than Info or Warning maps to "Error", including an enum value outside the
		/// three named ones.
		/// </summary>
		public string typeDescription
		{
			get
			{
				string r_;

				if (type == MessageType.Info)
				{
					r_ = "Info";
				}
				else if (type == MessageType.Warning)
				{
					r_ = "Warning";
				}
				else
				{
					r_ = "Error";
				}

				return r_;
			}
		}
	}

	[System.Reflection.DefaultMember("Item")]
	public class COperationResult : Collection<COperationResultMessage>
	{
		public enum ResultType
		{
			Success,
			SuccessWithWarnings,
			Failed,
			// The names 002's callers test a failed creation by; there is one failure value.
			FAILED = Failed,
			ERROR_UNDEFINED = Failed,
			Error = Failed
		};

		public COperationResult()
		{
		}

		/// <summary>
		/// Scans the messages in insertion order. An empty collection, or one with only Info
		/// messages, gives Success; any Warning gives SuccessWithWarnings; the first Error stops
		/// the scan with Failed. For example, Info, Warning, Error yields Failed, while Info,
		/// Warning yields SuccessWithWarnings.
		/// </summary>
		public ResultType result
		{
			get
			{
				IEnumerator<COperationResultMessage> b = null;
				COperationResultMessage message = null;
				IEnumerator<COperationResultMessage> finallyEnumerator;
				ResultType r_ = ResultType.Success;

				b = Items.GetEnumerator();

				try
				{
					while (b.MoveNext() == true)
					{
						message = b.Current;
						if (message.isError == true)
						{
							r_ = ResultType.Failed;
							break;
						}
						else if (message.isWarning == true)
						{
							r_ = ResultType.SuccessWithWarnings;
						}
					}
				}
				finally
				{
					finallyEnumerator = b;
					if (finallyEnumerator != null)
					{
						finallyEnumerator.Dispose();
					}
				}

				return r_;
			}
		}

		public string resultDescription
		{
			get
			{
				string r_;

				// Each comparison reads result again, so one call can scan all messages twice.
				if (result == ResultType.Success)
				{
					r_ = "OK";
				}
				else if (result == ResultType.SuccessWithWarnings)
				{
					r_ = "Warnings";
				}
				else
				{
					r_ = "Failed";
				}

				return r_;
			}
		}

 		public void addMessage(COperationResultMessage.MessageType messageType, string objectId, string description)
		{
			COperationResultMessage message = null;

			message = new COperationResultMessage(messageType, objectId, description);
			Add(message);
		}

		public void addMessage(COperationResultMessage message)
		{
			Add(message);
		}

		/// <summary>
		/// Adds the other result's messages in order after the existing ones. Both collections then
		/// hold the same message instances, so changing one message's fields shows in both.
		/// </summary>
		public void append(COperationResult otherResult)
		{
			IEnumerator<COperationResultMessage> otherResultEnumerator = null;
			COperationResultMessage message = null;

			otherResultEnumerator = otherResult.GetEnumerator();

			try
			{
				while (otherResultEnumerator.MoveNext())
				{
					message = otherResultEnumerator.Current;
					Add(message);
				}
			}
			finally
			{
				IEnumerator<COperationResultMessage> x = otherResultEnumerator;
				if (x != null)
				{
					x.Dispose();
				}
			}
		}
	}
}
