using System;
using System.Windows;
using System.Windows.Media;
using BrinoNex.Common.Mvvm;
using SelectDevices.Models;

namespace SelectDevices
{
    public class Message :PropertyChangedBase
    {
        private DateTime Date { get; set; }

        private string timestamp;
        public string Timestamp
        {
            get => timestamp;
            set
            {
                if (timestamp == value)
                    return;

                timestamp = value;
                RaisePropertyChanged("Timestamp");
            }
        }

        private string body;
        public string Body
        {
            get => body;
            set
            {
                if (body == value)
                    return;

                body = value;
                RaisePropertyChanged("Body");
            }
        }

        private bool isError;
        public bool IsError
        {
            get => isError;
            set
            {
                if (isError == value)
                    return;

                isError = value;
                RaisePropertyChanged("IsError");
            }
        }

        /// <summary>
        /// A new brush is built on each read: red for errors, black otherwise.
        /// </summary>
        public Brush Foreground
        {
            get
            {
                if (IsError)
                    return new SolidColorBrush(Colors.Red);
                else
                    return new SolidColorBrush(Colors.Black);
            }
        }

        public Message(string body, bool isError)
        {
            Date = DateTime.Now;
            // The format ends in " - " so that Timestamp + Body reads as one log line with no
            // extra separator.
            Timestamp = Date.ToString("M/d/y - h:mm:ss tt - ");

            // The "[ERROR] " prefix becomes part of Body, so copied log text keeps it. IsError is
            // stored separately and only picks the text colour.
            Body = isError ? "[ERROR] " + body : body;
            IsError = isError;
        }


    }
}
