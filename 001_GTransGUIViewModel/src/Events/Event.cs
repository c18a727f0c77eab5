using GTransCLR;
using System.Collections.Generic;

namespace GTransGUI.ViewModel.Events
{
	/// <summary>
	/// Carries the conversions that were just added, so listeners can pick them up without
	/// reloading the whole set.
	/// </summary>
	public class AddedCoordinateConversionEvent
	{
		public IEnumerable<CoordinateConversion> CoordinateConversions;
	}
	public class CoordinateConversionsSelectedEvent
	{
		public CoordinateConversionViewModel SelectedCoordinateConversion;
	}
	// just a message that used to tell that transformations in the database has been changed
	// and that some views needs to be updated.
	public class DatabaseChangedEvent
	{
	}

	/// <summary>
	/// Names the workspace alongside the instance, so receivers can switch on the name without
	/// inspecting the instance type.
	/// </summary>
	public class WorkspaceSelectedEvent
	{
		public WorkspaceHandler.WorkspaceNames WorkspaceName;
		public WorkSpaceBase SelectedWorkspace;
	}

	public class EstimationChangedEvent
	{
		public CoordinateOperator Transformation;
	}

	public class UserSettingsChangedEvent
	{
	}

}
