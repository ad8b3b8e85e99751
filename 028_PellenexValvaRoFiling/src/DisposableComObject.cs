namespace Pellenex.ValvaRo.Filing
{
    using System;
    using System.Runtime.InteropServices;

    // Holds a COM object for a using block and releases it at the end
    public sealed class DisposableComObject<T> : IDisposable where T : class
    {
        private T value;

        public DisposableComObject(T value)
        {
            this.value = value;
        }

        public T Value
        {
            get { return this.value; }
        }

        public void Dispose()
        {
            if (this.value != null && Marshal.IsComObject(this.value))
            {
                Marshal.ReleaseComObject(this.value);
            }
            this.value = null;
        }
    }
}
