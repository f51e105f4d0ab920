/*
 * Event data carrying one Backup, whose property only code in this assembly can set.
 */
using System;
using Valnelix.Rest.Core.DataModel.DirectObjects.Backups;

namespace Valnelix.Rest.Core.ValnelixEventArgs.Backups
{
	public class BackupEventArgs : EventArgs
	{
		public Backup Backup { get; internal set; }

		public BackupEventArgs()
		{
		}

		public BackupEventArgs(Backup backup)
		{
			Backup = backup;
		}
	}
}
