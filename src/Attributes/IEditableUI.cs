namespace Quest.MaintenancePlan.PL.Interfaces
{
    /// <summary>How an editor may treat the edited object</summary>
    public enum EditModeUI
    {
        AllowEdit
    }

    /// <summary>Something that can be edited in a dialog; true when the edit is accepted</summary>
    public interface IEditableUI
    {
        bool EditGUI(EditModeUI editMode);
    }
}
