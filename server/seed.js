// Seeds, with the master key, the rows the game reads and nothing else adds: the configuration URLs
// and the Instinct_GC patterns, each with its CSV. A row already there is left as it is.
const fs = require('fs');
const path = require('path');
const config = require('./config');

async function call(method, route, body, type = 'application/json') {
	const headers = { 'X-Parse-Application-Id': config.appId, 'X-Parse-Master-Key': config.masterKey, 'Content-Type': type };
	const res = await fetch(config.serverURL + route, { method, headers, body });
	if (!res.ok)
		throw new Error(`${method} ${route}: ${await res.text()}`);
	return res.json();
}

async function seed(className, key, row) {
	const where = encodeURIComponent(JSON.stringify({ [key]: row[key] }));
	if ((await call('GET', `/classes/${className}?where=${where}`)).results.length)
		return;
	if (row.datafile)
		row.datafile = { __type: 'File', name: (await call('POST', '/files/' + row.datafile, fs.readFileSync(path.join(__dirname, row.datafile)), 'text/csv')).name };
	await call('POST', `/classes/${className}`, JSON.stringify(row));
}

(async () => {
	const urls = { tos: 'https://example.org/terms', privacy: 'https://example.org/privacy', completion: 'https://example.org/completion' };
	for (const [name, val] of Object.entries(urls))
		await seed('configuration', 'name', { name, val });
	// Each CSV is named by its pattern's ticker, SYMBOL.TRADEDATE.
	for (const file of fs.readdirSync(__dirname).filter(f => f.endsWith('.csv')))
		await seed('data', 'ticker', { track: 'Instinct_GC', ticker: path.basename(file, '.csv'), datafile: file });
})().catch(e => {
	console.error(e.message);
	process.exit(1);
});
