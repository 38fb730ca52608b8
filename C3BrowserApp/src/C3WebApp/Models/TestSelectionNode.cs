/*
 * A node in the test selection tree; new nodes are enabled, with empty strings and no children or
 * tags.
 */
using System.Collections.Generic;

namespace C3WebApp.Models
{
	public class TestSelectionNode
	{
		public List<TestSelectionNode> Children;
		public string Key;
		public string Title;
		public bool Enable;
		public string TestNotification;
		public List<string> AdditionalTags;

		public TestSelectionNode()
		{
			Key = "";
			Title = "";
			Children = new List<TestSelectionNode>();
			TestNotification = "";
			Enable = true;
			AdditionalTags = new List<string>();
		}
	}
}
