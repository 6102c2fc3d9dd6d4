namespace HashiramaMod.Forms
{
    // Marks the states of a form's own skills. While one runs on any of the body's machines the
    // form does not leave: the exit (by key or a dry gauge) waits until the state is over, so a
    // form skill is never cut off by the form's end.
    public interface IFormState
    {
    }
}
