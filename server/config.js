// parse-server's settings, read by its CLI. The server URL, application id, master key and database
// come from the environment under parse-server's own names, with this machine's defaults.
const url = process.env.PARSE_SERVER_URL || 'http://localhost:1337/parse';

module.exports = {
	appId: process.env.PARSE_SERVER_APPLICATION_ID || 'trading',
	masterKey: process.env.PARSE_SERVER_MASTER_KEY || 'master',
	databaseURI: process.env.PARSE_SERVER_DATABASE_URI || 'postgres://parse:parse@localhost:5432/parse',
	serverURL: url,
	publicServerURL: url,
	port: Number(new URL(url).port) || 1337,
	appName: 'Trading',
	filesAdapter: { module: '@parse/fs-files-adapter' },
	emailAdapter: require('../stubs/mail'),
	// An unknown email fails, as UserManagement.resetPassword expects.
	passwordPolicy: { resetPasswordSuccessOnInvalidEmail: false },
	// TimeSeries creates the trading_data class with its first row.
	allowClientClassCreation: true
};
