namespace linglyder
{
    /// <summary>
    /// The base of the ribbon groups: each works on the text control and brings its tools in line
    /// with the selection in EnableToolButtons.
    /// </summary>
    public abstract class SuperRibbonGroup
    {
        protected TXTextControl.TextControl _txTextControl;

        public abstract void EnableToolButtons();
    }
}
