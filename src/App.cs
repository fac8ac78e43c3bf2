/*
 * Turns uncaught exceptions into message boxes through three global handlers installed at startup.
 * UI-thread dispatcher exceptions are marked handled, so the application keeps running. Unobserved
 * task exceptions are marked observed. Exceptions from other threads reach the app-domain handler,
 * which adds a fatal-error line when the runtime reports that the process is ending.
 */
namespace UpperComputer {
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
        
        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);

            //Dispatcher未捕获的异常
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;

            //Task线程内未捕获异常处理事件
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            //非UI线程未捕获异常处理事件(例如自己创建的一个子线程)
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// Dispatcher未捕获的异常
        /// </summary> 
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            try {
                // 设置该属性表示此异常已被处理，不需要再向上级抛出
                e.Handled = true;
                MessageBox.Show(e.Exception.Message, "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch(Exception ex) {
                // This runs only if showing the first message box throws. The exception is already
                // marked handled by then.
                MessageBox.Show("程序发生致命错误，将终止，请联系我们！");
            }
        }

        /// <summary>
        /// Task线程内未捕获异常处理事件
        /// </summary>  
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e) {
            MessageBox.Show(e.Exception.Message);
            // Marking the exception observed stops the task scheduler's unobserved-exception
            // policy from escalating it.
            e.SetObserved();
        }

        /// <summary>
        /// 非UI线程未捕获异常处理事件
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // IsTerminating is true when the runtime will end the process once this handler
            // returns.
            if(e.IsTerminating) {
                sb.Append("程序发生致命错误，将终止，请联系我们！\n");
            }
            sb.Append($"捕获未处理异常：");
            // ExceptionObject is typed object, so anything that is not an Exception is shown
            // through its string form.
            if(e.ExceptionObject is Exception) {
                sb.Append($"{((Exception)e.ExceptionObject).Message}");
            }
            else {
                sb.Append($"{e.ExceptionObject}");
            }
            MessageBox.Show(sb.ToString());
        }
    }
}
