/*
 * Exception for enrollment failures, carrying a message and, where there is one, the exception
 * that caused it.
 */
using System;

namespace EvmeDex.Enroll {
  public class CertificateEnrollmentException : Exception {
    public CertificateEnrollmentException(string message)
      : base(message) {
    }
    public CertificateEnrollmentException(string message, Exception innerException)
      : base(message, innerException) {
    }
  }
}
