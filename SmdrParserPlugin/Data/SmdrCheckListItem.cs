/*
 * Checklist entry for a WPF list that pairs a file name with a checked flag and an optional
 * SmdrData. Only IsChecked raises a change notification; StandartVisibility is computed from Data
 * on each read, and setting Data does not re-announce it.
 */
namespace SmdrParserPlugin.Data
{
    using System;
    using System.Windows;

    public class SmdrCheckListItem : BaseNotifier
    {
        #region Fields

        private bool m_isChecked;

        private string m_fileName;

        private SmdrData m_data;

        private bool m_isRemovable = true;

        #endregion

        #region Constructors and Destructors

        public SmdrCheckListItem()
        {
        }

        public SmdrCheckListItem(string _fileName, bool _isChecked) : this()
        {
            this.m_fileName = _fileName;

            this.m_isChecked = _isChecked;
        }

        #endregion

        #region Public Properties

        public bool IsRemovable
        {
            get
            {
                return this.m_isRemovable;
            }
            set
            {
                this.m_isRemovable = value;
            }
        }

        /// <summary>
        /// Visible only when Data exists and its IsStandart is true; otherwise Hidden rather than
        /// Collapsed, so the element keeps its layout space.
        /// </summary>
        public Visibility StandartVisibility
        {
            get
            {
                if (this.Data == null || !this.Data.IsStandart)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        public SmdrData Data
        {
            get
            {
                return this.m_data;
            }

            set
            {
                this.m_data = value;
            }
        }

        public bool IsChecked
        {
            get
            {
                return this.m_isChecked;
            }

            set
            {
                this.m_isChecked = value;
                this.NotifyPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Read-only; only the two-argument constructor sets it.
        /// </summary>
        public string FileName
        {
            get
            {
                return this.m_fileName;
            }
        }

        /// <summary>
        /// Case-sensitive removal of every .xml occurrence, not just a trailing one: site.xml gives
        /// site, while SITE.XML is unchanged. It throws when the file name is null, as after the
        /// parameterless constructor.
        /// </summary>
        public string AtsName
        {
            get
            {
                return this.m_fileName.Replace(".xml", "");
            }
        }

        #endregion
    }
}
