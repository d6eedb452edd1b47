/*
 * Abstract action whose subclasses implement a parameterless execute() that returns nothing.
 */
namespace DocEditorAddin.utils
{
    public abstract class Command
    {
        abstract public void execute();    

    }
}
