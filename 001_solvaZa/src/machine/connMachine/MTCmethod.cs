/*
 * Minimal contract exposing an integer state and a killer operation.
 */
namespace solvaZa.machine.connMachine
{
    public interface MTCmethod
    {
        int getStateMTC();

        void killer();

    }
}
