/*
 * Wraps a native keyring known only by an integer handle, where -1 marks that no handle is held.
 * Remove asks the native library to drop the handle and then resets the field to -1. The dispose
 * path and the private release helper both go through Remove, and the public Dispose also stops
 * the finalizer from running.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace kdrive.express.bindings
{
    public partial class Keyring : IDisposable
    {
        #region Members
        private int keyring_ = -1;
        #endregion

        #region Constructor
        public Keyring()
        {
            // Empty
        }
        #endregion

        #region Public API
        /// <summary>
        /// Returns the raw handle, which is -1 when none is held or after Remove.
        /// </summary>
        public int GetId()
        {
            return keyring_;
        }

        public void Remove()
        {
          NativeMethods.kdrive_keyring_remove(keyring_);
          // Resetting to -1 lets ReleaseNative skip a second native call for the same handle.
          this.keyring_ = -1;
        }
        #endregion

        #region Private API
        private void Cleanup()
        {
          ReleaseNative();
        }

        private void ReleaseNative()
        {
          // -1 is the no-handle sentinel, so this guard keeps it from reaching the native remove.
          if (keyring_ != -1)
          {
            this.Remove();
          }
        }

        /// <summary>
        /// Passes a native result code to NativeMethods.CheckResult and returns its verdict as a
        /// one-byte boolean.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private static bool validate(int e) {
          return NativeMethods.CheckResult(e);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
          // Both branches call Remove, since the only resource held here is the unmanaged handle.
          if (disposing)
          {
            this.Remove();
          }
          else
          {
              // If disposing equals false, the method has been called by the runtime from inside the finalizer and you should not reference other objects
              // Only unmanaged resources can be disposed
              this.Remove();
          }
        }

        public void Dispose()
        {
          this.Dispose(true);
          // Tells the runtime not to finalize this object once the handle has been released.
          GC.SuppressFinalize(this);
        }
        #endregion
    }
}
