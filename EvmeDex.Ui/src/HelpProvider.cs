/*
 * Opens a compiled HTML help file at its contents, at a named topic, or at a topic chosen from an
 * exception. The overloads without an owner pass null, and ShowHelpImpl then substitutes a hidden
 * form. That form is created on first use and kept afterwards.
 */
using System;
using System.Windows.Forms;

namespace EvmeDex.Ui
{
	public class HelpProvider
	{
		private readonly string chmFilename_;
		private Form dummyOwner_;

		public HelpProvider(string chmFilename)
		{
			chmFilename_ = chmFilename;
		}

		public void ShowHelp()
		{
			ShowHelp((Control) null);
		}

		public void ShowHelp(string topicName)
		{
			ShowHelp((Control) null, topicName);
		}

		public void ShowHelp(Exception exception)
		{
			ShowHelp((Control) null, exception);
		}

		public void ShowHelp(Control owner)
		{
			ShowHelpImpl(owner, HelpNavigator.TableOfContents, null);
		}

		public void ShowHelp(Control owner, string topicName)
		{
			ShowHelpImpl(owner, HelpNavigator.Topic, topicName);
		}

		/// <summary>
		/// A non-empty HelpLink picks a knowledge-base page: HelpLink "42" gives "kb42.html";
		/// otherwise "KnowledgeBase.html" is shown.
		/// </summary>
		public void ShowHelp(Control owner, Exception exception)
		{
			var topicName = "KnowledgeBase.html";
			if (exception != null && !string.IsNullOrEmpty(exception.HelpLink))
				topicName = string.Format("kb{0}.html", exception.HelpLink);
			ShowHelp(owner, topicName);
		}

		private void ShowHelpImpl(Control owner, HelpNavigator command, object param)
		{
			if (dummyOwner_ == null)
			{
				dummyOwner_ = new Form();
				dummyOwner_.CreateControl();
			}
			Help.ShowHelp(owner ?? dummyOwner_, chmFilename_, command, param);
		}
	}
}
