// Stand-in for the host shell, which is not on these machines and is not rebuilt. It takes the
// two calls the library makes and writes what each receives to standard output.
namespace CSharp_Shell
{
    public static class Console
    {
        public static void ExecCommand(string command)
        {
            System.Console.WriteLine(command);
        }
    }

    public static class Toast
    {
        public enum ToastLength { Short, Long }

        public static void Show(string text, ToastLength length)
        {
            System.Console.WriteLine("Toast (" + length + "): " + text);
        }
    }
}
