using System;
using System.IO;
using System.Net.Mail;
using SmdrParserPlugin.Properties;

namespace SmdrParserPlugin
{
    /// <summary>
    /// Отправляет сохранённую xml-конфигурацию письмом по SMTP. Сервер, порт, отправитель и
    /// получатель берутся из настроек плагина. Отправка начинается в конструкторе и завершается в
    /// фоне; ошибка отправки не выбрасывается.
    /// </summary>
    public class MailSender
    {
        public MailSender(string _xmlPath)
        {
            MailMessage _message = null;
            SmtpClient _client = null;
            try
            {
                string _fileName = Path.GetFileName(_xmlPath);
                _message = new MailMessage(Settings.Default.MailFrom, Settings.Default.MailTo,
                    "SMDR: " + _fileName, "Конфигурация парсера SMDR: " + _fileName);
                _message.Attachments.Add(new Attachment(_xmlPath));
                _client = new SmtpClient(Settings.Default.SmtpServer, Settings.Default.SmtpPort);
                _client.SendCompleted += (_sender, _args) =>
                {
                    _message.Dispose();
                    _client.Dispose();
                };
                _client.SendAsync(_message, null);
            }
            catch (Exception)
            {
                if (_message != null)
                {
                    _message.Dispose();
                }
                if (_client != null)
                {
                    _client.Dispose();
                }
            }
        }
    }
}
