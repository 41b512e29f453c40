/*
 * An exception that carries a string error code. Coordinador reads this code to build its error
 * reply.
 */
using System;

namespace NordeRen.Exceptions
{
    public class GeneralException : Exception
    {
        private String codigoError;

        public GeneralException(String codigoError)
            : base()
        {
            this.codigoError = codigoError;
        }

        public void setCodigoError(String codigoError)
        {
            this.codigoError = codigoError;
        }


        public String getCodigoError()
        {
            return codigoError;
        }
    }

}
