using System;

namespace NorviRio
{
    /*==================================================================
     * ProcessResult
     * 
     *    Holds the exit status and output of a remote process
     *==================================================================*/
    public class ProcessResult
    {
        private string _stdout;
        private string _stderr;
        private int _status;
        private string _lasterror;

        public string Stdout => _stdout;

        public string Stderr => _stderr;

        public int Status => _status;

        public string ErrorMessage
        {
            get => _lasterror;
            set => _lasterror = value;
        }

        // constructor
        public ProcessResult(string errormsg = "")
        {
            _lasterror = errormsg;
        }

        /// <summary>
        /// Reads, in this order, an int status, stdout and stderr. The return value is the status,
        /// or -1 when the packet is null or cannot be read.
        /// </summary>
        public int GetProcessResult(PacketParser pkt)
        {
            if (pkt == null)
            {
                _status = -1;
                _lasterror = "GetProcessResult: PacketParser is null.";
                cputilities.Log(_lasterror);
                return _status;
            }

            try
            {
                // capture the exit status (should always be 0 for success or <0 to indicate a problem)
                _status = pkt.get_int();

                // get stdout/stderr
                _stdout = pkt.get_string();
                _stderr = pkt.get_string();

            }
            catch (Exception ex)
            {
                _lasterror = "GetProcessResult: Exception thrown: " + ex.Message;
                cputilities.Log(_lasterror);
                // Status reports the failed read too.
                _status = -1;
                return _status;
            }
            return _status;
        }

    }
}
