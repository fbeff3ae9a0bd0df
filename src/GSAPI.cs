using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace PrimoSet
{
    /// <summary>
    /// One instance of the Ghostscript engine, driven through its C API. PrimoSet.dll.config maps
    /// the DLL to the engine's shared library under Mono.
    /// </summary>
    public class GSAPI
    {
        const string GS_DLL = "gsdll32.dll";
        const int e_NeedInput = -106; //more input wanted, no failure
        const int GS_PERMIT_FILE_READING = 0;

        [DllImport(GS_DLL)]
        private static extern int gsapi_new_instance(out IntPtr pinstance, IntPtr caller_handle);

        [DllImport(GS_DLL)]
        private static extern int gsapi_init_with_args(IntPtr instance, int argc, string[] argv);

        [DllImport(GS_DLL)]
        private static extern int gsapi_run_string_begin(IntPtr instance, int user_errors, out int pexit_code);

        [DllImport(GS_DLL)]
        private static extern int gsapi_run_string_continue(IntPtr instance, byte[] str, uint length, int user_errors, out int pexit_code);

        [DllImport(GS_DLL)]
        private static extern int gsapi_run_string_end(IntPtr instance, int user_errors, out int pexit_code);

        [DllImport(GS_DLL)]
        private static extern int gsapi_add_control_path(IntPtr instance, int type, string path);

        [DllImport(GS_DLL)]
        private static extern int gsapi_exit(IntPtr instance);

        [DllImport(GS_DLL)]
        private static extern void gsapi_delete_instance(IntPtr instance);

        private IntPtr instance = IntPtr.Zero;

        public int LastStatus; //The engine's first failing code of this instance

        /// <summary>
        /// Creates the instance and initialises it with args; IsInvalid tells when that failed.
        /// </summary>
        public GSAPI(string[] args)
        {
            if (gsapi_new_instance(out instance, IntPtr.Zero) < 0)
                return;

            LastStatus = gsapi_init_with_args(instance, args.Length, args);
            if (LastStatus < 0)
            {
                gsapi_exit(instance);
                gsapi_delete_instance(instance);
                instance = IntPtr.Zero;
            }
        }

        public bool IsInvalid()
        {
            return instance == IntPtr.Zero;
        }

        public int RunStringBegin()
        {
            int exit_code;
            return Track(gsapi_run_string_begin(instance, 0, out exit_code));
        }

        public int RunStringContinue(string str)
        {
            int exit_code;
            byte[] bytes = Encoding.Default.GetBytes(str);
            return Track(gsapi_run_string_continue(instance, bytes, (uint) bytes.Length, 0, out exit_code));
        }

        /// <summary>
        /// Lets the engine read the file at path, which -dSAFER refuses otherwise. The path takes the
        /// form the run string gives it, with forward slashes.
        /// </summary>
        public int PermitFileRead(string path)
        {
            return Track(gsapi_add_control_path(instance, GS_PERMIT_FILE_READING, path.Replace('\\', '/')));
        }

        /// <summary>
        /// Returns 0, or -1 when any call of this run failed; LastStatus then holds the engine's code.
        /// </summary>
        public int RunStringEnd()
        {
            int exit_code;
            Track(gsapi_run_string_end(instance, 0, out exit_code));
            return (LastStatus == 0) ? 0 : -1;
        }

        private int Track(int code)
        {
            if (code == e_NeedInput)
                code = 0;

            if (code < 0 && LastStatus == 0)
                LastStatus = code;

            return code;
        }

        /// <summary>
        /// Ends the instance, which completes the output file, and adds the command line to the
        /// conversion log at logPath.
        /// </summary>
        public void Dispose(string logPath, string commandLine)
        {
            if (IsInvalid())
                return;

            gsapi_exit(instance);
            gsapi_delete_instance(instance);
            instance = IntPtr.Zero;

            using (TextWriter tw = new StreamWriter(logPath, true))
            {
                tw.WriteLine("Command Line:" + commandLine);
            }
        }
    }
}
