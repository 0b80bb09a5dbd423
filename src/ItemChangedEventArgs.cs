/*
 * Carries the kind of collection change and the affected element to event handlers; both values
 * can also be set after construction.
 */
using System;
using System.ComponentModel;

	internal class ItemChangedEventArgs : EventArgs {
		private CollectionChangeAction action;
		private object element;

		public ItemChangedEventArgs() {
		}

		public ItemChangedEventArgs( CollectionChangeAction action, object element) {
			this.element = element;
			this.action = action;
		}

		public object Element {
			get { return element; }
			set { element = value; }
		}

		public CollectionChangeAction Action {
			get { return action; }
			set { action = value; }
		}
	}
