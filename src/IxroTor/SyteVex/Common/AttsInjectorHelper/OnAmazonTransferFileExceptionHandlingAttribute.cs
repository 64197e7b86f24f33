/*
 * Turns an exception from a decorated method into a false return value, after logging it through
 * AttsUnityContainer with the method named as type.method. S3 errors, and web errors wrapped as S3
 * errors, also get a user message. That message goes to the console, to the Windows event log
 * helper and to the target object's TransferToAmazonS3Error handler when the target has one.
 * Security and IO errors are only logged and written to the console, while an exception of exactly
 * type Exception is rethrown instead. Each target object gets its own aspect copy through
 * CreateInstance, so the imported handler belongs to that object.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security;
using Amazon.S3;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsUnity;
using IxroTor.SyteVex.Common.LogWinEvents;
using PostSharp.Aspects;
using PostSharp.Aspects.Advices;

namespace IxroTor.SyteVex.Common.AttsInjectorHelper
{
    /// <summary>
    /// Logs exceptions from file transfer methods and makes the method return false instead of
    /// throwing, except for plain Exception.
    /// </summary>
    [Serializable]
    public class OnAmazonTransferFileExceptionHandlingAttribute : OnExceptionAspect, IInstanceScopedAspect
    {
        /// <summary>
        /// Handed to the target's handler; the message to show is in ErrorMessageToDisplay.
        /// </summary>
        public class AmazonS3ExceptionEventArgs : EventArgs
        {
            public AmazonS3Exception AmazonS3Exception;
            public string ErrorMessageToDisplay;
        }

        /// <summary>
        /// Set by RuntimeInitialize for each method at run time rather than kept in the serialized
        /// aspect.
        /// </summary>
        [NonSerialized]
        private string _entireMethodName;

        /// <summary>
        /// Optional import; when the target lacks the member, the null check before invoking skips
        /// it.
        /// </summary>
        [ImportMember("TransferToAmazonS3Error", IsRequired = false, Order = ImportMemberOrder.AfterIntroductions)]
        public Action<object, AmazonS3ExceptionEventArgs> TransferToAmazonS3Error;

        public override void RuntimeInitialize(MethodBase method)
        {
            base.RuntimeInitialize(method);

            // For Transfer on S3Transfer this gives "S3Transfer.Transfer"; a method with no
            // declaring type gives "UnKnownType." followed by its name.
            _entireMethodName = method.DeclaringType != null
                ? method.DeclaringType.Name + "." + method.Name
                : "UnKnownType." + method.Name;
        }

        public override void OnException(MethodExecutionArgs args)
        {
            // For S3Transfer.Transfer and the message boom this reads "The S3Transfer.Transfer
            // threw the exception - boom ", trailing space included.
            string exceptionMessage = string.Format("The {0} threw the exception - {1} ",
                _entireMethodName, args.Exception.Message);
            // Logged before any type check, so every exception is logged, including the plain
            // Exception that is rethrown below.
            AttsUnityContainer.LogErrorUsingEnterpriseLogger(args, exceptionMessage);

            // Type checks use exact equality, so subclasses of these exceptions fall through to
            // the common return-false path.
            if (args.Exception.GetType() == typeof(AmazonS3Exception))
            {
                Console.WriteLine(exceptionMessage);

                AmazonS3Exception ex = (AmazonS3Exception)args.Exception;
                LogAmazonS3Exception(ex);
            }
            else if (args.Exception.GetType() == typeof(WebException))
            {
                Console.WriteLine(exceptionMessage);

                // The wrapper has no ErrorCode, so LogAmazonS3Exception takes its last branch: a
                // WebException saying no route becomes "An error occurred with the message 'no
                // route' when writing an object".
                LogAmazonS3Exception(new AmazonS3Exception(args.Exception.Message, args.Exception));
            }
            else if (args.Exception.GetType() == typeof(SecurityException))
            {
                Console.WriteLine(exceptionMessage);
            }
            else if (args.Exception.GetType() == typeof(IOException))
            {
                Console.WriteLine(exceptionMessage);
            }
            else if (args.Exception.GetType() == typeof(Exception))
            {
                // Only an exception of exactly type Exception is rethrown, wrapped with the
                // formatted message.
                throw new Exception(exceptionMessage);
            }

            // Setting false assumes the decorated method returns bool.
            args.ReturnValue = false;
            // Continue makes the call return args.ReturnValue instead of rethrowing the caught
            // exception.
            args.FlowBehavior = FlowBehavior.Continue;
        }

        private void LogAmazonS3Exception(AmazonS3Exception amazonS3Exception)
        {
            AmazonS3ExceptionEventArgs amazonS3ExceptionEventArgs = new AmazonS3ExceptionEventArgs();

            // ErrorCode can be null, so it is checked before comparing.
            if (amazonS3Exception.ErrorCode != null &&
                (amazonS3Exception.ErrorCode.Equals("InvalidAccessKeyId") || 
                amazonS3Exception.ErrorCode.Equals("InvalidSecurity")))
            {
                Console.WriteLine("Please check the provided AWS Credentials.");
                Console.WriteLine("If you haven't signed up for Amazon S3, please visit http://aws.amazon.com/s3");
                amazonS3ExceptionEventArgs.ErrorMessageToDisplay = "Please check the provided AWS Credentials.";
                amazonS3ExceptionEventArgs.ErrorMessageToDisplay += "If you haven't signed up for Amazon S3, please visit http://aws.amazon.com/s3";
            }
            else if (amazonS3Exception.ErrorCode != null &&
                amazonS3Exception.ErrorCode.Equals("NoSuchBucket"))
            {
                // For ErrorCode NoSuchBucket and the message gone this gives "BucketName request
                // does not exist on Amazon service; NoSuchBucket - gone".
                amazonS3ExceptionEventArgs.ErrorMessageToDisplay = ("BucketName request does not exist on Amazon service; " +
                    amazonS3Exception.ErrorCode + " - " + amazonS3Exception.Message);
            }
            else
            {
                Console.WriteLine("An error occurred with the message '{0}' when writing an object", amazonS3Exception.Message);
                amazonS3ExceptionEventArgs.ErrorMessageToDisplay = "An error occurred with the message '" +
                    amazonS3Exception.Message + "' when writing an object";
            }

            // Log message to Windows Event Viewer
            LogWinEventsHelper.LogErrorMessage(amazonS3ExceptionEventArgs.ErrorMessageToDisplay);

            // The handler is raised after the event log entry is written, with the same message.
            OnAmazonTransferErrors(amazonS3ExceptionEventArgs);
        }

        private void OnAmazonTransferErrors(AmazonS3ExceptionEventArgs amazonS3ExceptionEventArgs)
        {
            // Null when the import found no TransferToAmazonS3Error member on the target, so the
            // message then reaches only the logs.
            if (TransferToAmazonS3Error != null)
            {
                // Handler is called with a null sender.
                TransferToAmazonS3Error(null, amazonS3ExceptionEventArgs);
            }
        }

        public object CreateInstance(AdviceArgs adviceArgs)
        {
            // A shallow copy per target object, so _entireMethodName set by RuntimeInitialize
            // carries over while the imported handler can differ per object.
            return MemberwiseClone();
        }

        /// <summary>
        /// Nothing is set up per object; the copy already holds the method name.
        /// </summary>
        public void RuntimeInitializeInstance()
        {
        }

    }
}
