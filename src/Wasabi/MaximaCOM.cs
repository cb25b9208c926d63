/*
 * Runs the external Maxima program once per command. The command is written into an input batch
 * file, Maxima is started with redirected streams and told to batch that file, and the last result
 * is read back from an output file. Init_maxima must run before the first Send_cmd, and both file
 * paths must be set.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;

namespace Wasabi
{
    class MaximaCOM
    {
        public string Maxima_Path
        {
            get;
            set;
        }
        public string out_tmpfile_Path
        {
            get;
            set;
        }
        public string in_tmpfile_Path
        {
            get;
            set;
        }

        private Process maxima = new Process();

        public void Init_maxima()
        {
            maxima.StartInfo.FileName = Maxima_Path;
            maxima.StartInfo.UseShellExecute = false;
            maxima.StartInfo.RedirectStandardInput = true;
            maxima.StartInfo.RedirectStandardOutput = true;
            maxima.StartInfo.RedirectStandardError = true;

            maxima.StartInfo.CreateNoWindow = true;
        }

        public string Send_cmd(string cmd, string pre_def = "")
        {
            // Old files are removed first, so a result from an earlier run cannot be read back if
            // this run writes nothing.
            File.Delete(in_tmpfile_Path);
            File.Delete(out_tmpfile_Path);

            // Adds a missing closing ';' so each statement ends properly in the batch file; empty
            // strings are left empty.
            if (pre_def != "")
            {
                if(pre_def[pre_def.Count()-1] != ';'){
                    pre_def = pre_def + ";";
                }
            }
            if (cmd != "")
            {
                if(cmd[cmd.Count()-1] != ';'){
                    cmd = cmd + ";";
                }
            }
            // stringout writes the last result, %, to the output file, and quit() ends the
            // session. Backslashes are doubled because the paths sit inside Maxima string
            // literals.
            File.WriteAllText(
                in_tmpfile_Path,
                pre_def + "\r\n" +
                cmd + "\r\n" +
                String.Format("stringout(\"{0}\", %);", out_tmpfile_Path.Replace("\\", "\\\\")) +
                "quit();");
            maxima.Start();
            maxima.StandardInput.WriteLine("batch (\"" + in_tmpfile_Path.Replace("\\", "\\\\") + "\");");
            // Closing standard input ends the process too when an error stops the batch before
            // quit(); it would otherwise wait at its prompt.
            maxima.StandardInput.Close();

            // Draining standard output before WaitForExit keeps Maxima from blocking on a full
            // output pipe.
            maxima.StandardOutput.ReadToEnd();
            maxima.WaitForExit();
            maxima.Close();
            return File.ReadAllText(out_tmpfile_Path);
        }

        public string Simplify(string exp, string pre_def = "")
        {
            // The command already ends in ';', so none is added. The semicolons and line breaks
            // that stringout writes around the result are stripped.
            return Send_cmd("ratsimp(" + exp + ");", pre_def).Replace(";", "").Replace("\n", "");
        }
    }
}
