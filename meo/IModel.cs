using System;

namespace meo
{
	/// <summary>
	/// Файл содержимого: имя текущего файла и события об изменении имени и
	/// необходимости сохранения.
	/// </summary>
	public interface IFileModel
	{
		event EventHandler CurrentFileNameChange;
		event EventHandler NeedSaveChange;

		string CurrentFileName { get; }
	}

	/// <summary>
	/// Содержимое страницы как файл: создание, открытие, сохранение и обмен
	/// текстом содержимого со страницей.
	/// </summary>
	public interface IModel : IFileModel
	{
		void New();
		void Open(string filename);
		void Save();
		void SaveAs(string filename);

		string getContentText(string format);
		void setContentText(string meo_content, string format);

		bool isOgranizationValid();
		int getInvalidRecordsCount();
		int getRecordsCount();
		string getDefaultFileName();

		bool NeedSave { get; }
	}
}
